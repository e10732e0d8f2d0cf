/*
 * Callbacks a viewer receives when a marker is added, removed or changed, each returning a bool.
 */
namespace melvania.processing.markers
{
    public interface IMarkerViewer
    {
        bool OnMarkerAdded(Marker m);
        bool OnMarkerRemoved(Marker m);
        bool OnMarkerChanged(Marker m);
    }
}
