// Stand-in for HandyControl: a number box (a text box over a range value)
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls;

public class NumericUpDown : RangeBase
{
    public NumericUpDown()
    {
        Minimum = double.MinValue;
        Maximum = double.MaxValue;
        // Templates only a bound text box, without HandyControl's up and down buttons.
        var box = new FrameworkElementFactory(typeof(TextBox));
        box.SetBinding(TextBox.TextProperty, new Binding(nameof(Value)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
        Template = new ControlTemplate(typeof(NumericUpDown)) { VisualTree = box };
    }
}
