/*
 * Bindable status display for one scan head. It exposes the head's id, whether it has pending
 * changes and whether it is offline as dependency properties. The constructor points the inner
 * panel's DataContext at the control, so the markup inside binds to these values.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalveNia.Controls
{
	/// <summary>
	/// Interaction logic for StatusIndicator.xaml
	/// </summary>
	public partial class StatusIndicator: UserControl
	{
		/// <summary>
		/// Represents the scan head id bindable property
		/// </summary>
		public static readonly DependencyProperty ScanHeadIdProperty =
			DependencyProperty.Register("ScanHeadId", typeof(uint), typeof(StatusIndicator), new PropertyMetadata((uint)0));

		/// <summary>
		/// Represents the scan head id bindable property
		/// </summary>
		public uint ScanHeadId
		{
			// Casting to uint is valid because the property is registered with a uint default; WPF
			// rejects a default whose type differs from the property type.
			get => (uint)GetValue(ScanHeadIdProperty);
			set => SetValue(ScanHeadIdProperty, value);
		}
		
		/// <summary>
		/// Represents the has changes bindable property
		/// </summary>
		public static readonly DependencyProperty HasChangesProperty =
			DependencyProperty.Register("HasChanges", typeof(bool), typeof(StatusIndicator), new PropertyMetadata(false));

		/// <summary>
		/// Represents the has changes bindable property
		/// </summary>
		public bool HasChanges
		{
			get => (bool)GetValue(HasChangesProperty);
			set => SetValue(HasChangesProperty, value);
		}


		/// <summary>
		/// Represents the is offline bindable property
		/// </summary>
		public static readonly DependencyProperty IsOfflineProperty =
			DependencyProperty.Register("IsOffline", typeof(bool), typeof(StatusIndicator), new PropertyMetadata(false));

		/// <summary>
		/// Represents the is offline bindable property
		/// </summary>
		public bool IsOffline
		{
			get => (bool)GetValue(IsOfflineProperty);
			set => SetValue(IsOfflineProperty, value);
		}
		
		/// <summary>
		/// The status indicator constructor
		/// </summary>
		public StatusIndicator()
		{
			InitializeComponent();
			// Only the inner panel is rebound, so bindings set on the control from outside still
			// use the inherited DataContext.
			context.DataContext = this;
		}
	}
}
