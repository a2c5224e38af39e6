using System.ComponentModel.Design;
using System.Windows.Forms.Design;

namespace Keyboard
{
    /// <summary>
    /// Hands the VirtualKeyboard's smart tag to the designer.
    /// </summary>
    public class VirtualKeyboardDesigner : ControlDesigner
    {
        private DesignerActionListCollection actionLists;

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (null == actionLists)
                {
                    actionLists = new DesignerActionListCollection();
                    actionLists.Add(new VirtualKeyboardActionList(this.Component));
                }
                return actionLists;
            }
        }
    }
}
