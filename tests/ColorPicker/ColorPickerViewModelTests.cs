// The colour picker's model (002_CylaTiaWPF) through its public members, as its window drives it.
// No WPF type is created, so these run under Mono.
using System.Drawing;
using CylaTia.WPF.CustomControls;
using Xunit;

namespace Tests.ColorPicker
{
    public class ColorPickerViewModelTests
    {
        private static void AssertRgb(int r, int g, int b, Color c)
        {
            // Compares only red, green and blue as one tuple, so alpha is ignored and a failure
            // shows all three channels together.
            Assert.Equal((r, g, b), (c.R, c.G, c.B));
        }

        // Opening the picker on a colour, then moving the brightness slider.

        [Fact]
        public void Colour_SplitsIntoFullBrightnessReferenceAndSlider()
        {
            // The brightest channel, 100, becomes the slider as 100/255, and the reference scales
            // every channel by 255/100, so 50 gives 127.5, which is expected as 127.
            var model = new ColorPickerViewModel(Color.FromArgb(100, 50, 0));

            AssertRgb(100, 50, 0, model.Color);
            AssertRgb(255, 127, 0, model.ReferenceColor);
            Assert.Equal(100 / 255.0, model.SliderValue, 6);
            Assert.Equal("#643200", model.HexCode);
        }

        [Fact]
        public void Slider_RescalesReferenceIntoColourChannelsAndHex()
        {
            var model = new ColorPickerViewModel(Color.FromArgb(100, 50, 0));

            // Slider 0.5 scales the unchanged reference (255, 127, 0): 127.5 and 63.5 are expected
            // as 127 and 63, which is 7F and 3F in hex.
            model.SliderValue = 0.5;

            AssertRgb(127, 63, 0, model.Color);
            Assert.Equal((127, 63, 0), (model.Red, model.Green, model.Blue));
            Assert.Equal("#7F3F00", model.HexCode);
            AssertRgb(255, 127, 0, model.ReferenceColor);
        }

        // Typing a channel or a hex code.

        [Fact]
        public void Channel_ChangesColourAndSplitsItAgain()
        {
            var model = new ColorPickerViewModel(Color.FromArgb(100, 50, 0));

            // Green 200 is now the brightest channel, so the slider becomes 200/255 and red 100
            // scales by 255/200 to 127.5, which is expected as 127.
            model.Green = 200;

            AssertRgb(100, 200, 0, model.Color);
            Assert.Equal("#64C800", model.HexCode);
            AssertRgb(127, 255, 0, model.ReferenceColor);
            Assert.Equal(200 / 255.0, model.SliderValue, 6);
        }

        /// <summary>
        /// With or without the #, six hex digits set the colour, and the code is written back with
        /// # in front; pure green's brightest channel is 255, so the slider is 1.
        /// </summary>
        [Theory]
        [InlineData("00FF00")]
        [InlineData("#00FF00")]
        public void HexCode_OfSixOrSevenCharacters_SetsColour(string typed)
        {
            var model = new ColorPickerViewModel(Color.FromArgb(100, 50, 0));

            model.HexCode = typed;

            Assert.Equal("#00FF00", model.HexCode);
            AssertRgb(0, 255, 0, model.Color);
            Assert.Equal((0, 255, 0), (model.Red, model.Green, model.Blue));
            Assert.Equal(1.0, model.SliderValue, 6);
        }

        /// <summary>
        /// Text that is not a whole colour stays as typed and leaves the colour at its old value.
        /// </summary>
        [Theory]
        [InlineData("#12")]
        [InlineData("#12345")]
        public void HexCode_Partial_IsKeptAsTypedAndLeavesColour(string typed)
        {
            var model = new ColorPickerViewModel(Color.FromArgb(100, 50, 0));

            model.HexCode = typed;

            Assert.Equal(typed, model.HexCode);
            AssertRgb(100, 50, 0, model.Color);
        }

        // Black has no hue.

        [Fact]
        public void Black_UsesWhiteReferenceAndZeroSlider()
        {
            // With every channel 0 there is no brightest channel to scale by, so the reference
            // falls back to white and the slider to 0.
            var model = new ColorPickerViewModel(Color.FromArgb(0, 0, 0));

            AssertRgb(255, 255, 255, model.ReferenceColor);
            Assert.Equal(0.0, model.SliderValue);
            Assert.Equal("#000000", model.HexCode);
        }

        [Fact]
        public void Black_TypedKeepsReference_SoSliderBringsHueBack()
        {
            var model = new ColorPickerViewModel(Color.FromArgb(255, 0, 0));

            // Red 0 makes the colour black, but the reference keeps red, so setting the slider
            // back to 1 gives (255, 0, 0) and not white.
            model.Red = 0;
            Assert.Equal(0.0, model.SliderValue);
            AssertRgb(255, 0, 0, model.ReferenceColor);

            model.SliderValue = 1;
            AssertRgb(255, 0, 0, model.Color);
        }

        // The colour wheel.

        [Fact]
        public void WheelMarker_ForPureRed_SitsAtHueZeroOnTheRim()
        {
            var model = new ColorPickerViewModel(Color.FromArgb(255, 0, 0));

            // Both marker coordinates are fixed pixel values, so a change to the wheel's size or
            // centre needs new expected numbers here.
            Assert.Equal(248.5, model.ColorPickerCircleViewModel.SelectedPositionX, 3);
            Assert.Equal(120.5, model.ColorPickerCircleViewModel.SelectedPositionY, 3);
        }

        [Fact]
        public void WheelPick_BecomesReferenceScaledBySlider()
        {
            var model = new ColorPickerViewModel(Color.FromArgb(100, 50, 0));

            // A wheel pick replaces the reference but keeps the slider at 100/255, so blue 255
            // becomes 100, which is 64 in hex.
            model.ColorPickerCircleViewModel.Color = Color.FromArgb(0, 0, 255);

            AssertRgb(0, 0, 255, model.ReferenceColor);
            AssertRgb(0, 0, 100, model.Color);
            Assert.Equal("#000064", model.HexCode);
        }

        // Apply.

        [Fact]
        public void Apply_SetsIsAppliedBeforeRaisingRequestClose()
        {
            var model = new ColorPickerViewModel(Color.FromArgb(100, 50, 0));
            bool appliedWhenClosed = false;
            // The handler reads IsApplied at the moment RequestClose is raised, so the test fails
            // if the flag is set only after the event.
            model.RequestClose += (s, e) => appliedWhenClosed = model.IsApplied;

            model.ApplyCommand.Execute(null);

            Assert.True(appliedWhenClosed);
        }
    }
}
