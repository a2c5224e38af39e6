/*
 * Drives the virtual keyboard in two ways. The first test moves the real mouse onto its buttons
 * with xdotool and watches what reaches a focused text box. The second builds it on a design
 * surface, where the control's smart-tag action list switches which button groups are visible.
 * Clicks are only sent after the form is shown and activated and the text box holds focus. After
 * each click the test pumps messages until the text box shows the expected text.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Keyboard;
using Xunit;

namespace LorsaRix.Tests
{
    public class KeyboardTests
    {
        [Fact]
        public void ClickedKeys_TypeIntoTheFocusedTextBox()
        {
            // The manual start position keeps the form at a known place on screen, so the buttons'
            // screen coordinates are predictable.
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(20, 20), ClientSize = new Size(640, 220) })
            {
                var textBox = new TextBox { Location = new Point(10, 10), Width = 300 };
                var keyboard = new VirtualKeyboard { Location = new Point(10, 40) };
                form.Controls.Add(textBox);
                form.Controls.Add(keyboard);
                form.Show();
                form.Activate();
                textBox.Focus();
                // Clicks wait until the text box really has focus, or the typed characters would
                // go nowhere.
                Helpers.PumpUntil(() => textBox.Focused);

                // Each step's expected text builds on the one before: "a", then "a1", Backspace
                // takes it back to "a", and Space gives "a ".
                Click(keyboard, "a", "a", textBox);
                Click(keyboard, "1", "a1", textBox);
                Click(keyboard, "Backspace", "a", textBox);
                Click(keyboard, "Space", "a ", textBox);
                // Focus must still be in the text box after all the clicks, so pressing keyboard
                // buttons must not take focus away.
                Assert.True(textBox.Focused);
            }
        }

        static void Click(VirtualKeyboard keyboard, string key, string expected, TextBox textBox)
        {
            // Find searches nested controls by name, and one key name can match buttons in several
            // groups, so the first visible match is the one on screen.
            Control button = keyboard.Controls.Find(key, true).First(c => c.Visible);
            // The button's client centre is turned into screen coordinates because xdotool moves
            // the pointer in screen space.
            Point centre = button.PointToScreen(new Point(button.Width / 2, button.Height / 2));
            Helpers.Run("xdotool", "mousemove " + centre.X + " " + centre.Y + " click 1");
            // Pumping the message loop lets the click's input be processed before the text is
            // checked.
            Helpers.PumpUntil(() => textBox.Text == expected);
            Assert.Equal(expected, textBox.Text);
        }

        [Fact]
        public void Designer_HandsOnTheSmartTag_WhoseItemsSetTheControl()
        {
            using (var surface = new DesignSurface())
            {
                // Loading a UserControl root gives a host whose CreateComponent attaches the
                // designer registered for VirtualKeyboard.
                surface.BeginLoad(typeof(UserControl));
                var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                var keyboard = (VirtualKeyboard)host.CreateComponent(typeof(VirtualKeyboard));
                ((Control)host.RootComponent).Controls.Add(keyboard);

                var designer = Assert.IsType<VirtualKeyboardDesigner>(host.GetDesigner(keyboard));
                var list = Assert.IsType<VirtualKeyboardActionList>(designer.ActionLists[0]);
                var items = list.GetSortedActionItems().Cast<DesignerActionItem>().ToList();
                // The sorted items start with one "Appearance" header, followed by exactly three
                // property items in this order.
                Assert.Equal("Appearance", Assert.IsType<DesignerActionHeaderItem>(items[0]).DisplayName);
                Assert.Equal(new[] { "ShowNumericButtons", "ShowFunctionButtons", "IsNumeric" },
                    items.Skip(1).Cast<DesignerActionPropertyItem>().Select(i => i.MemberName));

                // Each group panel is found as the parent of a key unique to it; "7" occurs in
                // more than one group, and the last match is the numeric pad's.
                Control letters = keyboard.Controls.Find("q", true).Single().Parent;
                Control function = keyboard.Controls.Find("F1", true).Single().Parent;
                Control numbers = keyboard.Controls.Find("7", true).Last().Parent;
                // These properties are read back from the keyboard below, so the action list must
                // write through to the control.
                list.IsNumeric = true;
                list.ShowFunctionButtons = false;
                list.ShowNumericButtons = false;

                Assert.True(keyboard.IsNumeric);
                Assert.False(keyboard.ShowFunctionButtons);
                // With IsNumeric on, the letter and function groups hide while the numeric group
                // stays visible, even though ShowNumericButtons was set false.
                Assert.False(letters.Visible || function.Visible);
                Assert.True(numbers.Visible);

                // Turning IsNumeric off brings the letters back and hides the numbers again, as
                // ShowNumericButtons is false.
                list.IsNumeric = false;
                Assert.True(letters.Visible);
                Assert.False(numbers.Visible);
            }
        }
    }
}
