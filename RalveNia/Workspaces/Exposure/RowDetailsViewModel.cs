/*
 * Edits the exposure settings of one scan head and pushes them back as a new configuration.
 * Setting ScanHead loads its six exposure values into fields and builds a RowDetailsValidator for
 * that head. Each property change schedules Apply through a debounced delegate. Apply validates,
 * replaces ScanHead.Exposure and raises ApplyConfiguration. Through IDataErrorInfo, bindings show
 * the validator's messages for each property.
 */
using Caliburn.Micro;
using FluentValidation.Results;
using JoeScan.Pinchot;
using RalveNia.Helpers;
using NLog;
using ScanSystemBuilder.Dto;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace RalveNia.Workspaces.Exposure
{
	public class RowDetailsViewModel : Screen, System.ComponentModel.IDataErrorInfo
	{
		private readonly ILogger logger;
		private RowDetailsValidator validator;
		private ScanHeadDto currentHead;
		private uint minLaserOnTimeUs;
		private uint defLaserOnTimeUs;
		private uint maxLaserOnTimeUs;
		private uint laserDetectionThreshold;
		private uint saturationThreshold;
		private uint saturationPercentage;
		/// <summary>
		/// Built in the constructor by passing Apply and 300 to DebounceHelper.Debounce. The lambda
		/// ignores its int argument, so setters pass 1.
		/// </summary>
		private Action<int> DelayedApply;

		public RowDetailsViewModel(ILogger logger)
		{
			this.logger = logger;
			DelayedApply = DebounceHelper.Debounce<int>(q =>
			{
				Apply();
			}, 300);
		}

		/// <summary>
		///     Occurs when configuration changes are submitted.
		/// </summary>
		public event EventHandler ApplyConfiguration;

		/// <summary>
		/// Must be set before Apply, CopyToAll or Reset, since it creates the validator they use.
		/// </summary>
		public ScanHeadDto ScanHead
		{
			get => currentHead;
			set
			{
				currentHead = value;

				validator = new RowDetailsValidator(currentHead);

				// Fields are written directly rather than through the setters, so loading a head
				// schedules no Apply.
				minLaserOnTimeUs = currentHead.Exposure.MinLaserOnTimeUs;
				defLaserOnTimeUs = currentHead.Exposure.DefLaserOnTimeUs;
				maxLaserOnTimeUs = currentHead.Exposure.MaxLaserOnTimeUs;
				laserDetectionThreshold = currentHead.Exposure.LaserDetectionThreshold;
				saturationThreshold = currentHead.Exposure.SaturationThreshold;
				saturationPercentage = currentHead.Exposure.SaturationPercentage;

				Refresh();
			}
		}

		/// <summary>
		///     Gets and sets the minimum laser on time in microseconds.
		/// </summary>
		public uint MinLaserOnTimeUs
		{
			get => minLaserOnTimeUs;
			set
			{
				// Returning on an equal value keeps rebinding from scheduling an Apply; the other
				// five setters do the same.
				if (value == minLaserOnTimeUs)
				{
					return;
				}

				minLaserOnTimeUs = value;

				NotifyOfPropertyChange(() => MinLaserOnTimeUs);
				DelayedApply(1);
			}
		}

		/// <summary>
		///     Gets and sets the default laser on time in microseconds.
		/// </summary>
		public uint DefLaserOnTimeUs
		{
			get => defLaserOnTimeUs;
			set
			{
				if (value == defLaserOnTimeUs)
				{
					return;
				}

				defLaserOnTimeUs = value;

				NotifyOfPropertyChange(() => DefLaserOnTimeUs);
				DelayedApply(1);
			}
		}

		/// <summary>
		///     Gets and sets the maximum laser on time in microseconds.
		/// </summary>
		public uint MaxLaserOnTimeUs
		{
			get => maxLaserOnTimeUs;
			set
			{
				if (value == maxLaserOnTimeUs)
				{
					return;
				}

				maxLaserOnTimeUs = value;

				NotifyOfPropertyChange(() => MaxLaserOnTimeUs);
				DelayedApply(1);
			}
		}

		/// <summary>
		///     Gets and sets the laser detection threshold.
		/// </summary>
		public uint LaserDetectionThreshold
		{
			get => laserDetectionThreshold;
			set
			{
				if (value == laserDetectionThreshold)
				{
					return;
				}

				laserDetectionThreshold = value;

				NotifyOfPropertyChange(() => LaserDetectionThreshold);
				DelayedApply(1);
			}
		}

		/// <summary>
		///     Gets and sets the saturation threshold.
		/// </summary>
		public uint SaturationThreshold
		{
			get => saturationThreshold;
			set
			{
				if (value == saturationThreshold)
				{
					return;
				}

				saturationThreshold = value;

				NotifyOfPropertyChange(() => SaturationThreshold);
				DelayedApply(1);
			}
		}

		/// <summary>
		///     Gets and sets the saturation percentage.
		/// </summary>
		public uint SaturationPercentage
		{
			get => saturationPercentage;
			set
			{
				if (value == saturationPercentage)
				{
					return;
				}

				saturationPercentage = value;

				NotifyOfPropertyChange(() => SaturationPercentage);
				DelayedApply(1);
			}
		}

		public void Apply()
		{
			// Invalid input is dropped silently, and the bound errors come from Error and the
			// indexer.
			if (!validator.Validate(this).IsValid)
			{
				return;
			}

			// Built from the head's current Exposure, with the six edited values set over it.
			var newConfiguration = new ScanHeadConfigurationDto(ScanHead.Exposure)
			{
				MinLaserOnTimeUs = MinLaserOnTimeUs,
				DefLaserOnTimeUs = DefLaserOnTimeUs,
				MaxLaserOnTimeUs = MaxLaserOnTimeUs,
				LaserDetectionThreshold = LaserDetectionThreshold,
				SaturationThreshold = SaturationThreshold,
				SaturationPercentage = SaturationPercentage,
			};

			ScanHead.Exposure = newConfiguration;
			OnApplyConfiguration();
		}


		public void Reset()
		{
			// Defaults come from a new JoeScan.Pinchot ScanHeadConfiguration, whose
			// DefaultLaserOnTimeUs maps to DefLaserOnTimeUs. Changed values also schedule
			// debounced Applies, but Apply runs right away as well.
			var reset = new ScanHeadConfiguration();
			MinLaserOnTimeUs = reset.MinLaserOnTimeUs;
			DefLaserOnTimeUs = reset.DefaultLaserOnTimeUs;
			MaxLaserOnTimeUs = reset.MaxLaserOnTimeUs;
			LaserDetectionThreshold = reset.LaserDetectionThreshold;
			SaturationThreshold = reset.SaturationThreshold;
			SaturationPercentage = reset.SaturationPercentage;

			Apply();
		}

		public void CopyToAll()
		{
			if (!validator.Validate(this).IsValid)
			{
				return;
			}

			// Covers every head in the parent, this one included. Each head gets a configuration
			// built from this head's Exposure, and the event is raised once per head, so four
			// heads raise four events.
			foreach (var scanHeadDto in ScanHead.Parent.ScanHeads.Values)
			{
				var newConfiguration = new ScanHeadConfigurationDto(ScanHead.Exposure)
				{
					MinLaserOnTimeUs = MinLaserOnTimeUs,
					DefLaserOnTimeUs = DefLaserOnTimeUs,
					MaxLaserOnTimeUs = MaxLaserOnTimeUs,
					LaserDetectionThreshold = LaserDetectionThreshold,
					SaturationThreshold = SaturationThreshold,
					SaturationPercentage = SaturationPercentage,
				};

				scanHeadDto.Exposure = newConfiguration;
				OnApplyConfiguration();
			}
		}

		/// <inheritdoc />
		public override object GetView(object context = null)
		{
			// Always returns null.
			return null;
		}


		/// <summary>
		///     Called when configuration changes are submitted.
		/// </summary>
		protected virtual void OnApplyConfiguration()
		{
			ApplyConfiguration?.Invoke(this, System.EventArgs.Empty);
		}

		/// <inheritdoc />
		public string Error
		{
			get
			{
				if (validator == null)
				{
					return string.Empty;
				}

				// Messages from all failed rules are joined with line breaks; the result is empty
				// when no validator exists yet or no rule fails.
				var result = validator.Validate(this);
				return result != null && result.Errors.Any()
					? string.Join(Environment.NewLine,
						result.Errors.Select(x => x.ErrorMessage).ToArray())
					: string.Empty;
			}
		}

		/// <inheritdoc />
		public string this[string columnName]
		{
			get
			{
				if (validator == null)
				{
					return "";
				}

				// Only the first failure whose PropertyName matches columnName is reported.
				var error = validator.Validate(this).Errors.FirstOrDefault(p => p.PropertyName == columnName);
				if (error != null)
				{
					return error.ErrorMessage;
				}

				return "";
			}
		}
	}
}
