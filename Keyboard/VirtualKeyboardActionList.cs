using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq.Expressions;

namespace Keyboard
{
    public class VirtualKeyboardActionList : DesignerActionList
    {
        private VirtualKeyboard keybControl = null;

        public bool ShowNumericButtons
        {
            // Use accessor to manage highlighting.
            get { return this.keybControl.ShowNumericButtons; }
            // Writing through the PropertyDescriptor rather than the control's setter lets the
            // designer record the change, so it can be undone and is saved.
            set { this.GetPropertyByName(GetPropertyName<bool>(() => this.keybControl.ShowNumericButtons)).SetValue(this.keybControl, value); }
        }

        public bool ShowFunctionButtons
        {
            // Use accessor to manage highlighting.
            get { return this.keybControl.ShowFunctionButtons; }
            set { this.GetPropertyByName(GetPropertyName<bool>(() => this.keybControl.ShowFunctionButtons)).SetValue(this.keybControl, value); }
        }

        public bool IsNumeric
        {
            // Use accessor to manage highlighting.
            get { return this.keybControl.IsNumeric; }
            set { this.GetPropertyByName(GetPropertyName<bool>(() => this.keybControl.IsNumeric)).SetValue(this.keybControl, value); }
        }

        public VirtualKeyboardActionList(IComponent component) : base(component)
        {
            // Any component other than a VirtualKeyboard leaves keybControl null.
            this.keybControl = component as VirtualKeyboard;
        }

        private PropertyDescriptor GetPropertyByName(String propName)
        {
            // Looks the name up on the component, not on this list, so a missing property raises
            // ArgumentException instead of returning null.
            PropertyDescriptor prop = TypeDescriptor.GetProperties(this.keybControl)[propName];
            if (null == prop)
            {
                throw new ArgumentException(@"Matching VirtualKeyboard property not found!", propName);
            }
            else
            {
                return prop;
            }
        }

        // https://stackoverflow.com/questions/4111513/how-do-i-query-a-property-name-with-linq
        private static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            // Works only for lambdas whose body is a member access; any other shape makes the cast
            // yield null and Member throws.
            return (propertyExpression.Body as MemberExpression).Member.Name;
        }

        public override DesignerActionItemCollection GetSortedActionItems()
        {
            DesignerActionItemCollection items = new DesignerActionItemCollection();

            string grp = "Appearance";

            items.Add(new DesignerActionHeaderItem(grp));

            // The first argument must match a property name of this action list, which the
            // designer reads and writes; taking it from the lambda keeps both names in step.
            items.Add(new DesignerActionPropertyItem(GetPropertyName<bool>(() => this.keybControl.ShowNumericButtons),"Show Numeric Buttons",grp, "Shows/Hides numeric area."));

            items.Add(new DesignerActionPropertyItem(GetPropertyName<bool>(() => this.keybControl.ShowFunctionButtons), "Show Function Buttons", grp, "Shows/Hides function buttons area."));

            items.Add(new DesignerActionPropertyItem(GetPropertyName<bool>(() => this.keybControl.IsNumeric), "Numeric keyboard", grp, "Is it numeric keyboard"));

            return items;
        }
    }
}
