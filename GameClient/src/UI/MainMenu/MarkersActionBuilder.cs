/*
 * Creates MarkerAction popups updated by the main menu application, each destroying itself as soon
 * as it is hidden.
 */
namespace GameClient.UI.MainMenu
{
    public class MarkersActionBuilder : IMarkerBuilder<MarkerAction>
    {
        public MarkerAction BuildMarker()
        {
            var markerAction = new MarkerAction();
            markerAction.SetUpdater(MainMenuApplication.Instance);
            markerAction.OnHidden.AddListener(() =>
            {
                markerAction.Destroy(0);
            });

            return markerAction;
        }
    }
}
