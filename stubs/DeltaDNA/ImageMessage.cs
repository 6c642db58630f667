// Stand-in for the deltaDNA SDK (DeltaDNA.ImageMessage, with the members the game's copy of it adds): made from an engagement whose response holds an "image"; its resources are fetched only from a file on this machine; an instance keeps what is set on it and draws nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace DeltaDNA
{
    public class ImageMessage
    {
        private bool showing;

        public event Action OnDidReceiveResources;
        public event Action<string> OnDidFailToReceiveResources;
        public event Action<EventArgs> OnDismiss;
        public event Action<EventArgs> OnAction;

        private readonly string url;

        private ImageMessage(string url)
        {
            this.url = url;
            GameObject = new UnityEngine.GameObject("DeltaDNA Image Message");
        }

        /// <summary>The object the message is drawn under.</summary>
        public UnityEngine.GameObject GameObject { get; private set; }

        // What the game sets on the confirm button, kept (nothing is drawn).
        private string confirmButtonLabel;
        private string confirmButtonOldPrice;
        private Currency confirmButtonCurrency;
        private UnityEngine.Font confirmButtonFont;

        /// <summary>A message only when the engagement's response holds an "image" (its "url" names the image).</summary>
        public static ImageMessage Create(Engagement engagement)
        {
            if (engagement == null || engagement.JSON == null || !engagement.JSON.ContainsKey("image"))
            {
                return null;
            }
            Dictionary<string, object> image = engagement.JSON["image"] as Dictionary<string, object>;
            return new ImageMessage(image != null && image.ContainsKey("url") ? image["url"] as string : null);
        }

        /// <summary>The resources count as received when the url names a file on this machine (file:///...); with no network, anything else fails.</summary>
        public void FetchResources()
        {
            Uri uri;
            if (url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile && File.Exists(uri.LocalPath))
            {
                Action received = OnDidReceiveResources;
                if (received != null)
                {
                    received();
                }
                return;
            }
            Action<string> failed = OnDidFailToReceiveResources;
            if (failed != null)
            {
                failed("No network: image resources cannot be downloaded from " + url);
            }
        }

        public bool IsShowing()
        {
            return showing;
        }

        public void Show()
        {
            showing = true;
        }

        public void Close()
        {
            showing = false;
        }

        public void SetConfirmButtonLabel(string label, Currency currency)
        {
            confirmButtonLabel = label;
            confirmButtonOldPrice = null;
            confirmButtonCurrency = currency;
        }

        public void SetConfirmButtonPrices(string oldPrice, string newPrice, Currency currency)
        {
            confirmButtonOldPrice = oldPrice;
            confirmButtonLabel = newPrice;
            confirmButtonCurrency = currency;
        }

        public void SetConfirmButtonFont(UnityEngine.Font font)
        {
            confirmButtonFont = font;
        }

        /// <summary>What a button of the message did (nothing raises it here).</summary>
        public class EventArgs : System.EventArgs
        {
            internal EventArgs(string actionType)
            {
                ActionType = actionType;
            }

            public string ActionType { get; private set; }
        }
    }
}
