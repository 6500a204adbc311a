// The colour picker's model from 002_CylaTiaWPF, without its window: builds the model from a colour
// given as #RRGGBB, applies the edits given after it (red=, green=, blue=, hex=, slider=), prints the
// model after each, then applies it.
using System;
using System.Drawing;
using System.Globalization;
using CylaTia.WPF.CustomControls;

namespace Example
{
    internal static class ColourCommand
    {
        public static int Run(string[] args)
        {
            // args[0] is the word "colour" passed on from Main, so a colour needs at least two
            // arguments. Usage errors return 2.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example.exe colour #RRGGBB [red=N|green=N|blue=N|hex=TEXT|slider=X ...]");
                return 2;
            }
            // FromHtml throws on text it cannot read, and that exception leaves Run before
            // anything is printed.
            var model = new ColorPickerViewModel(ColorTranslator.FromHtml(args[1]));
            Print(args[1], model);
            for (int i = 2; i < args.Length; i++)
            {
                string edit = args[i];
                // The text is split at the first '=' only, so the value may hold further '='
                // signs. An edit with no '=' keeps the whole text as its name and an empty value,
                // so "red" alone fails in int.Parse.
                int eq = edit.IndexOf('=');
                string name = eq < 0 ? edit : edit.Substring(0, eq);
                string value = eq < 0 ? "" : edit.Substring(eq + 1);
                switch (name)
                {
                    case "red": model.Red = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "green": model.Green = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "blue": model.Blue = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "hex": model.HexCode = value; break;
                    // Invariant culture makes "0.5" parse the same whatever the machine's decimal
                    // separator is.
                    case "slider": model.SliderValue = double.Parse(value, CultureInfo.InvariantCulture); break;
                    default:
                        // An unknown edit stops the run, so later edits and the apply step are
                        // skipped.
                        Console.WriteLine("unknown edit: " + edit);
                        return 2;
                }
                Print(edit, model);
            }
            // Subscribed only after the edits, so any RequestClose raised while editing is not
            // printed.
            model.RequestClose += (sender, e) => Console.WriteLine("RequestClose raised, IsApplied=" + ((ColorPickerViewModel)sender).IsApplied);
            model.ApplyCommand.Execute(null);
            model.Dispose();
            return 0;
        }

        private static void Print(string step, ColorPickerViewModel model)
        {
            Color c = model.Color;
            // {0,-12} left-aligns the step text in 12 columns so the values line up. Slider shows
            // up to three decimals, so 0.5 prints as "0.5" and 1 as "1".
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "{0,-12} Color=({1}, {2}, {3}) HexCode={4} Slider={5:0.###} Marker=({6:0.##}, {7:0.##})",
                step, c.R, c.G, c.B, model.HexCode, model.SliderValue,
                model.ColorPickerCircleViewModel.SelectedPositionX, model.ColorPickerCircleViewModel.SelectedPositionY));
        }
    }
}
