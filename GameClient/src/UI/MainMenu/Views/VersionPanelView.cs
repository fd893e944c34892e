/*
 * Reads a version string from an XML text asset under Resources when the object wakes and, on
 * success, puts it in a child text and turns on the child image.
 */
using System;
using System.Xml;
using Common.Debug;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views
{
    public sealed class VersionPanelView : MonoBehaviour, IReferencingObject
    {
        private Text versionText;
        private Image versionImage;
        private string url;

        private void Awake()
        {
            versionText = transform.FindChildComponent<Text>("VersionImg*/VersionText*");
            versionImage = transform.FindChildComponent<Image>("VersionImg*");
            // The path field is set by its initializer before Awake runs, so the asset location is
            // complete here.
            url = "content_android/" + path;
            TryShowVersion();
        }

        #region IReferencingObject implementation

        public void InitReferences()
        {
        }

        #endregion

        private void TryShowVersion()
        {
            var versionDocument = new XmlDocument();
            // Clearing the resolver keeps the parser from fetching external resources the XML
            // refers to.
            versionDocument.XmlResolver = null;
            var textAsset = UnityEngine.Resources.Load<TextAsset>(url);
            if (textAsset == null)
            {
                // With no asset, the image is not activated.
                return;
            }
            try
            {
                versionDocument.LoadXml(textAsset.text);
            }
            catch (Exception e)
            {
                ClientMonitor.logger.Log(LogTag.FailureExpected, "version.xml saved with UTF-8 BOM, check it. " + e.Message);
                return;
            }
            
            // Takes the text of the root element named version.
            versionText.text = versionDocument.SelectSingleNode("version").InnerText;
            versionImage.gameObject.SetActive(true);
        }

        private string path = "general/service_texts/version";
    }
}
