/*
 * Checks the four-box IP address control by hosting one in a shown form per test and reaching its
 * boxes txtIP1 to txtIP4 by name. Tests set box text directly and raise key events by invoking
 * Control's protected OnKeyDown and OnKeyPress through reflection. Assertions then read back box
 * text, focus, Handled flags and IPAddress. The tests cover splitting and joining addresses, the
 * error box for short addresses, key filtering, per-box range rollback, focus moves both automatic
 * and key-driven, and the control's TextChanged event reporting which box changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ralleto;
using Xunit;

namespace Tests
{
    public class IPBoxTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own form and box from
        /// these initialisers.
        /// </summary>
        Form form = new Form();
        CtrlMaskedIPBox box = new CtrlMaskedIPBox();

        public IPBoxTests()
        {
            form.ClientSize = box.Size;
            form.Controls.Add(box);
            // The form is shown so the boxes can take focus, which the focus tests assert.
            form.Show();
            Application.DoEvents();
        }

        public void Dispose() { form.Dispose(); }

        /// <summary>
        /// n runs from 1 to 4, left to right.
        /// </summary>
        TextBox Part(int n) { return (TextBox)box.Controls.Find("txtIP" + n, true)[0]; }

        static void Raise(Control control, string handler, EventArgs args)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        static void KeyDown(TextBox tb, Keys key) { Raise(tb, "OnKeyDown", new KeyEventArgs(key)); }

        string Typed(int n, string text)
        {
            // Reading the text back after setting it shows any rollback the control's change
            // handling applied.
            Part(n).Text = text;
            return Part(n).Text;
        }

        bool Handled(char c)
        {
            // Handled set to true means the box rejects the character.
            KeyPressEventArgs e = new KeyPressEventArgs(c);
            Raise(Part(2), "OnKeyPress", e);
            return e.Handled;
        }

        [Fact]
        public void AddressShowsInFourBoxesAndReadsBackOnlyWhenFull()
        {
            box.IPAddress = "10.20.30.40";
            Assert.Equal(new[] { "10", "20", "30", "40" }, Enumerable.Range(1, 4).Select(n => Part(n).Text));
            Assert.Equal("10.20.30.40", box.IPAddress);

            Part(3).Text = "";
            // One empty box makes IPAddress read as empty.
            Assert.Equal("", box.IPAddress);

            box.IPAddress = "";
            Assert.All(Enumerable.Range(1, 4), n => Assert.Equal("", Part(n).Text));
        }

        [Fact]
        public void AddressWithFewerThanFourPartsShowsErrorBox()
        {
            // Closes the modal error box, as a person would.
            Form shown = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // The setter blocks while the modal error box is open, so the timer closes it. If
                // no box ever appears, shown stays null and the assertion fails.
                shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (shown == null) return;
                timer.Dispose();
                shown.Close();
            };
            timer.Start();
            box.IPAddress = "10.20.30";
            Assert.NotNull(shown);
        }

        [Fact]
        public void OnlyDigitsAndBackspaceGoIn()
        {
            // Letters, the dot, minus and space are rejected. Digits and backspace pass through.
            Assert.All("a.- ", c => Assert.True(Handled(c)));
            Assert.All("09\b", c => Assert.False(Handled(c)));
        }

        [Fact]
        public void OutOfRangeRollsBackToThatBoxsOwnValue()
        {
            // The first box accepts 1 to 223, so 224 and 0 fall back to its previous empty text.
            Assert.Equal("", Typed(1, "224"));
            Assert.Equal("", Typed(1, "0"));
            Assert.Equal("223", Typed(1, "223"));

            box.IPAddress = "10.20.30.40";
            Assert.Equal("255", Typed(2, "255"));
            // Each box rolls back to its own last good value: 400 becomes 40, 256 becomes the 255
            // just typed, and a value too long for an int becomes 30 rather than throwing.
            Assert.Equal("40", Typed(4, "400"));
            Assert.Equal("255", Typed(2, "256"));
            Assert.Equal("30", Typed(3, "99999999999"));
            Assert.Equal("10.255.30.40", box.IPAddress);
        }

        [Fact]
        public void ThirdDigitMovesOnToNextBox()
        {
            Part(1).Focus();
            Part(1).Text = "19";
            Assert.True(Part(1).Focused);
            // A third digit moves focus to the next box, while two digits keep it in place.
            Part(1).Text = "192";
            Assert.True(Part(2).Focused);
        }

        [Fact]
        public void KeysMoveBetweenBoxes()
        {
            box.IPAddress = "10.20.30.40";
            Part(2).Focus();
            // Decimal moves focus on from a box with text but not from an empty one. Back in an
            // empty box returns to the previous box.
            KeyDown(Part(2), Keys.Decimal);
            Assert.True(Part(3).Focused);

            Part(3).Text = "";
            KeyDown(Part(3), Keys.Decimal);
            Assert.True(Part(3).Focused);

            KeyDown(Part(3), Keys.Back);
            Assert.True(Part(2).Focused);
            Part(2).SelectionStart = 0;
            // Left moves back only with the caret at 0, and never past box 1. Right moves on only
            // with the caret at the end of the text.
            KeyDown(Part(2), Keys.Left);
            Assert.True(Part(1).Focused);
            KeyDown(Part(1), Keys.Left);
            Assert.True(Part(1).Focused);

            Part(1).SelectionStart = 1;
            KeyDown(Part(1), Keys.Right);
            Assert.True(Part(1).Focused);
            Part(1).SelectionStart = 2;
            KeyDown(Part(1), Keys.Right);
            Assert.True(Part(2).Focused);

            Part(4).Focus();
            Part(4).SelectionStart = 2;
            // Box 4 is last, so neither Right nor Decimal moves focus out of it.
            KeyDown(Part(4), Keys.Right);
            KeyDown(Part(4), Keys.Decimal);
            Assert.True(Part(4).Focused);
        }

        [Fact]
        public void TextChangedTellsWhichBoxChanged()
        {
            List<TextBox> changed = new List<TextBox>();
            // The control's own TextChanged event names the box that changed, once per change and
            // in order.
            box.TextChanged += (sender, e) => changed.Add(e.TextBox);
            Part(2).Text = "8";
            Part(3).Text = "16";
            Assert.Equal(new[] { Part(2), Part(3) }, changed);
        }
    }
}
