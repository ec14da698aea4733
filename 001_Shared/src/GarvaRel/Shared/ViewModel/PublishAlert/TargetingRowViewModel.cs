/*
 * Row view models for a targeting summary. Each row takes a target method, looks up its title from
 * resources, and exposes a TargetType so a view can tell the row kinds apart. The detailed row
 * holds targeted and blocked counts, while the specified row holds a formatted count. UpdateRow
 * refreshes either kind from a new Targeting.
 */
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.PublishAlert
{
    public abstract class TargetingRowViewModel
    {
        public virtual TargetType TargetType { get { return TargetType.Base; } }
        public TargetMethod Method { get; private set; }
        public string Title { get; private set; }

        public TargetingRowViewModel(TargetMethod method)
        {
            this.Method = method;
            // The key is "target_" plus the method's resx code, resolved in the resource culture;
            // ResourceManager returns null if no such key exists.
            this.Title = global::Res.strings.ResourceManager.GetString("target_" + method.ToResxCode(), global::Res.strings.Culture);
        }

        public abstract void UpdateRow(Targeting targeting);
    }

    public class DetailedTargetingRowViewModel : TargetingRowViewModel
    {
        public override TargetType TargetType { get { return TargetType.Detailed; } }
        public bool IsEnable { get; private set; }
        public int Targeted { get; private set; }
        public int Blocked { get; private set; }

        public DetailedTargetingRowViewModel(TargetMethod method, Targeting targeting) : base(method)
        {
            // Only the distribution lists method gives an enabled row.
            IsEnable = method == TargetMethod.DistributionLists;
            Targeted = targeting.TargetedCount;
            Blocked = targeting.BlockedCount;
        }

        public override void UpdateRow(Targeting targeting)
        {
            Targeted = targeting.TargetedCount;
            Blocked = targeting.BlockedCount;
        }
    }

    public class SpecifiedTargetingRowViewModel : TargetingRowViewModel
    {
        public override TargetType TargetType { get { return TargetType.Specified; } }
        public string DescriptionText { get; private set; }
        
        public SpecifiedTargetingRowViewModel(TargetMethod method, Targeting targeting) : base(method)
        {
            // Puts targeting.Count into the localized specified_format string; UpdateRow repeats
            // this with the new count.
            DescriptionText = string.Format(global::Res.strings.specified_format, targeting.Count);
        }

        public override void UpdateRow(Targeting targeting)
        {
            DescriptionText = string.Format(global::Res.strings.specified_format, targeting.Count);
        }
    }
}
