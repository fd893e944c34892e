/*
 * Creates MarkerNew popups updated by the main menu application, each destroying itself when its
 * OnHidden event fires.
 */
namespace GameClient.UI.MainMenu
{
    public class MarkersNewBuilder : IMarkerBuilder<MarkerNew>
    {
        public MarkerNew BuildMarker()
        {
            var markerNew = new MarkerNew();
            markerNew.SetUpdater(MainMenuApplication.Instance);
            markerNew.OnHidden.AddListener(() =>
            {
                markerNew.Destroy(0);
            });

            return markerNew;
        }
    }
}
