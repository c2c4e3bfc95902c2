/*
 * Checks that the style selector draws a preview for every style and, when confirmed, returns the
 * clicked style, or the first one if nothing was clicked.
 */
using System.Linq;
using System.Windows.Forms;
using FocusLock.Example;
using Xunit;

namespace FocusLock.Tests
{
    public class StyleSelectorFormTests
    {
        private readonly Style[] _styles = Program.CreateStyles();

        [Fact]
        public void ClickingPreviewThenConfirmReturnsThatStyle()
        {
            using (StyleSelectorForm form = new StyleSelectorForm(_styles, Program.CreateThemes()[0]))
            {
                // One preview image is expected for each of the five styles.
                Assert.Equal(5, Ui.All(form).OfType<PictureBox>().Count(p => p.Image != null));

                // The preview is the first control in the panel that holds the style's name label.
                Ui.Click(Ui.Find<Label>(form, _styles[4].Name).Parent.Controls[0]);
                Ui.Click(Ui.Find<Button>(form, "确认选择"));

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Same(_styles[4], form.SelectedStyle);
            }
        }

        [Fact]
        public void ConfirmWithoutClickReturnsTheFirstStyle()
        {
            using (StyleSelectorForm form = new StyleSelectorForm(_styles, Program.CreateThemes()[0]))
            {
                // With no click, the selection starts at the first style.
                Ui.Click(Ui.Find<Button>(form, "确认选择"));

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Same(_styles[0], form.SelectedStyle);
            }
        }
    }
}
