/*
 * Shows a scan head's number as text. It falls back to a question mark for a negative number and
 * shrinks the font for numbers of two or more digits. Changing HeadNumber drives DisplayName
 * through the property callback, and the markup's root element binds to the control itself to show
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalveNia.Controls;

/// <summary>
/// Interaction logic for HeadIndicator.xaml
/// </summary>
public partial class HeadIndicator : UserControl
{
    /// <summary>
    /// Represents the head number bindable property
    /// </summary>
    public static readonly DependencyProperty HeadNumberProperty =
        DependencyProperty.Register(nameof(HeadNumber),
                                    typeof(int), 
                                    typeof(HeadIndicator),
                                    new PropertyMetadata(-1, 
                                                         new PropertyChangedCallback(HeadNumberChanged)));
    /// <summary>
    /// Property changed callback for Head Number
    /// </summary>
    /// <param name="d">The dependency object</param>
    /// <param name="e">The changed event args</param>
    private static void HeadNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HeadIndicator c)
        {
            // Removing the local font size first makes the 75% shrink apply to the inherited size
            // every time. Repeated large numbers therefore do not keep shrinking the text, and
            // going back to a single digit restores the normal size.
            c.ClearValue( FontSizeProperty );
            if ((int)e.NewValue < 0)
            {
                c.DisplayName = "?";
            }
            else
            {
                c.DisplayName = $"{e.NewValue}";
                if ((int)e.NewValue > 9)
                {
                    // For example, an inherited size of 16 becomes 12 for head 10.
                    c.SetValue(FontSizeProperty, 
                        new FontSizeConverter().ConvertFrom(c.FontSize * 0.75));
                }
            }
        }
    }

    /// <summary>
    /// Represents the head number bindable property
    /// </summary>
    public int HeadNumber
    {
        get => (int)GetValue(HeadNumberProperty);
        set => SetValue(HeadNumberProperty, value);
    }

    /// <summary>
    /// Represents the display name for the control
    /// </summary>
    public static readonly DependencyProperty DisplayNameProperty =
        DependencyProperty.Register(nameof(DisplayName),
            typeof(string),
            typeof(HeadIndicator),
            new PropertyMetadata("?"));

    /// <summary>
    /// Represents the string passed to the control
    /// </summary>
    public string DisplayName
    {
        get => (string)GetValue(DisplayNameProperty);
        set => SetValue(DisplayNameProperty, value);
    }

    /// <summary>
    /// The head indicator constructor
    /// </summary>
    public HeadIndicator()
    {
        InitializeComponent();
        // Giving only the root this DataContext lets inner bindings reach HeadNumber and
        // DisplayName, while the control itself keeps its inherited DataContext for bindings set
        // from outside.
        Root.DataContext = this; // Set the root element to be bound to the class instance
    }
}
