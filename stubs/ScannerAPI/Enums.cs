// Stand-in for the scanner API's value types: the settings the demo window offers and the states the scanner reports.
namespace Leica.Scanning.ScannerAPI.Data
{
    public enum ScanResolution { Normal }

    public enum ScanQuality { Normal }

    public enum AreaFilterValue { NoFilter }

    /// <summary>Export filters, passed with a scan export.</summary>
    public class AdvancedConfiguration
    {
        public AdvancedConfiguration(bool removeIntensityOverloadedPixels, bool removeMixedPixels, bool removeLowQualityPixels, AreaFilterValue areaFilter)
        {
            RemoveIntensityOverloadedPixels = removeIntensityOverloadedPixels;
            RemoveMixedPixels = removeMixedPixels;
            RemoveLowQualityPixels = removeLowQualityPixels;
            AreaFilter = areaFilter;
        }

        public bool RemoveIntensityOverloadedPixels { get; private set; }
        public bool RemoveMixedPixels { get; private set; }
        public bool RemoveLowQualityPixels { get; private set; }
        public AreaFilterValue AreaFilter { get; private set; }
    }
}

namespace Leica.Scanning.ScannerAPI.Control
{
    public enum ScannerState { Unknown, Ready, Busy, Paused }
}
