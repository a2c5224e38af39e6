using System.ComponentModel;
using System.Windows.Forms;

namespace Keyboard
{
    [Designer(typeof(VirtualKeyboardDesigner))]
    public partial class VirtualKeyboard : UserControl
    {
        // Each string is a row of keys; a key is a single character or a name from SendKeys' list.
        private static readonly string[] FunctionKeys = { "Esc F1 F2 F3 F4 F5 F6 F7 F8 F9 F10 F11 F12" };
        private static readonly string[] LetterKeys = { "1 2 3 4 5 6 7 8 9 0 Backspace", "Tab q w e r t y u i o p", "a s d f g h j k l Enter", "z x c v b n m , . Space" };
        private static readonly string[] NumericKeys = { "7 8 9", "4 5 6", "1 2 3", "0 . Backspace" };

        private bool showFunctionButtons = true;
        private bool showNumericButtons = true;
        private bool isNumeric = false;

        public VirtualKeyboard()
        {
            InitializeComponent();
            AddKeys(functionPanel, FunctionKeys);
            AddKeys(letterPanel, LetterKeys);
            AddKeys(numericPanel, NumericKeys);
        }

        [Category("Appearance"), DefaultValue(true), Description("Shows/Hides function buttons area.")]
        public bool ShowFunctionButtons
        {
            get { return showFunctionButtons; }
            set { showFunctionButtons = value; UpdateAreas(); }
        }

        [Category("Appearance"), DefaultValue(true), Description("Shows/Hides numeric area.")]
        public bool ShowNumericButtons
        {
            get { return showNumericButtons; }
            set { showNumericButtons = value; UpdateAreas(); }
        }

        [Category("Appearance"), DefaultValue(false), Description("Is it numeric keyboard")]
        public bool IsNumeric
        {
            get { return isNumeric; }
            set { isNumeric = value; UpdateAreas(); }
        }

        private void UpdateAreas()
        {
            functionPanel.Visible = showFunctionButtons;
            numericPanel.Visible = showNumericButtons || isNumeric;
            letterPanel.Visible = !isNumeric;
            // Without the letter area the number pad takes the keyboard's whole width.
            numericPanel.Dock = isNumeric ? DockStyle.Fill : DockStyle.Right;
        }

        private static void AddKeys(FlowLayoutPanel panel, string[] rows)
        {
            foreach (string row in rows)
            {
                Control last = null;
                foreach (string key in row.Split(' '))
                {
                    last = new KeyButton(key);
                    panel.Controls.Add(last);
                }
                panel.SetFlowBreak(last, true);
            }
        }

        /// <summary>
        /// A key never takes the focus, so that what it sends goes to the control that has it.
        /// </summary>
        private class KeyButton : Button
        {
            private readonly string keys;

            public KeyButton(string key)
            {
                SetStyle(ControlStyles.Selectable, false);
                Text = key;
                Name = key;
                Size = new System.Drawing.Size(key.Length > 1 ? 30 + 6 * key.Length : 30, 30);
                Margin = new Padding(1);
                keys = key == "Space" ? " " : key.Length > 1 ? "{" + key.ToUpperInvariant() + "}" : key;
            }

            protected override void OnClick(System.EventArgs e)
            {
                base.OnClick(e);
                SendKeys.Send(keys);
            }
        }
    }
}
