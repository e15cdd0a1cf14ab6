/*
 * Parses gesture text for XAML. Commas separate key sequences, and plus signs join a sequence's
 * modifiers and keys. For example, "Ctrl+K, Ctrl+C" gives two sequences, each with Control and one
 * key.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace RalveNia.Input
{
    public class MultiKeyGestureConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
        {
            var gesture = new MultiKeyGesture();
            var keyConverter = new KeyConverter();
            // A value that is not a string fails the cast; empty pieces between separators are
            // skipped.
            foreach (var text in ((string)value).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var sequence = new KeySequence();
                // A part that starts with a non-letter is never a modifier, because Enum.TryParse
                // would accept a digit such as "1" as a numeric ModifierKeys value.
                foreach (var part in text.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    // "Ctrl", "Shift", "Alt" and "Windows" are modifiers; anything else is a key.
                    if (char.IsLetter(part[0]) && Enum.TryParse(part.Equals("Ctrl", StringComparison.OrdinalIgnoreCase) ? "Control" : part, true, out ModifierKeys modifier))
                    {
                        // Several modifiers in one sequence combine by OR.
                        sequence.Modifiers |= modifier;
                    }
                    else
                    {
                        // Names that KeyConverter does not recognize throw here.
                        sequence.Keys.Add((Key)keyConverter.ConvertFromInvariantString(part)!);
                    }
                }

                gesture.KeySequences.Add(sequence);
            }

            return gesture;
        }
    }
}
