/*
 * Validates the exposure fields of a RowDetailsViewModel against one scan head's specification,
 * using FluentValidation. Each laser-on time must lie within the head's own limits, the two
 * thresholds within 1 to 1023, and the saturation percentage within 0 to 100, all inclusive. The
 * three laser-on times must also be ordered, with min not above default and default not above max.
 */
using FluentValidation;
using ScanSystemBuilder.Dto;

namespace RalveNia.Workspaces.Exposure
{
    public class RowDetailsValidator : AbstractValidator<RowDetailsViewModel>
    {
        private readonly ScanHeadDto scanHead;

        public RowDetailsValidator(ScanHeadDto scanHead)
        {
            this.scanHead = scanHead;

            // Bounds and messages are read from the specification once, when the rules are built,
            // so a validator fits only the head it was made for. Values are compared after casting
            // to int.
            RuleFor(q => (int)q.MinLaserOnTimeUs)
                .InclusiveBetween((int)scanHead.Specification.MinLaserOnTimeUs, (int)scanHead.Specification.MaxLaserOnTimeUs)
                .WithMessage($"MinLaserOnTime must be between {scanHead.Specification.MinLaserOnTimeUs} and {scanHead.Specification.MaxLaserOnTimeUs}");

            RuleFor(q => (int)q.DefLaserOnTimeUs)
                .InclusiveBetween((int)scanHead.Specification.MinLaserOnTimeUs, (int)scanHead.Specification.MaxLaserOnTimeUs)
                .WithMessage($"DefaultLaserOnTime must be between {scanHead.Specification.MinLaserOnTimeUs} and {scanHead.Specification.MaxLaserOnTimeUs}");

            RuleFor(q => (int)q.MaxLaserOnTimeUs)
                .InclusiveBetween((int)scanHead.Specification.MinLaserOnTimeUs, (int)scanHead.Specification.MaxLaserOnTimeUs)
                .WithMessage($"MaxLaserOnTime must be between {scanHead.Specification.MinLaserOnTimeUs} and {scanHead.Specification.MaxLaserOnTimeUs}");

            RuleFor(q => (int)q.LaserDetectionThreshold)
                .InclusiveBetween(1, 1023)
                .WithMessage("Laser Detection Threshold must be between 1 and 1023");

            RuleFor(q => (int)q.SaturationThreshold)
                .InclusiveBetween(1, 1023)
                .WithMessage("Saturation Threshold must be between 1 and 1023");

            RuleFor(q => (int)q.SaturationPercentage)
                .InclusiveBetween(0, 100)
                .WithMessage("Saturation Percentage must be between 0 and 100");
            
            // min lower than default, default lower than max
            RuleFor(q => q.MinLaserOnTimeUs)
                .LessThanOrEqualTo(q => q.DefLaserOnTimeUs)
                .WithMessage("MinLaserOnTime must be less than or equal to DefaultLaserOnTime");
            
            // Ordering is checked apart from range. With limits 10 to 1000, a min of 20 and a
            // default of 15 each pass their range rule but fail the min-before-default rule. A
            // default above max breaks both this rule and the next, giving one message on each
            // property.
            RuleFor(q => q.DefLaserOnTimeUs)
                .LessThanOrEqualTo(q => q.MaxLaserOnTimeUs)
                .WithMessage("DefaultLaserOnTime must be less than or equal to MaxLaserOnTime");
            
            RuleFor(q => q.MaxLaserOnTimeUs)
                .GreaterThanOrEqualTo(q => q.DefLaserOnTimeUs)
                .WithMessage("MaxLaserOnTime must be greater than or equal to DefaultLaserOnTime");
        }
    }
}
