// Stand-in for the deltaDNA SDK (DeltaDNA.ImageMessage, with the members the game's copy of it adds): made from an engagement whose response holds an "image"; its resources are fetched only from a file on this machine; shown, it draws one tappable child object per element the image's layout lists, and a tap raises the element's action.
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
        private readonly Dictionary<string, object> image;

        private ImageMessage(Dictionary<string, object> image)
        {
            this.image = image;
            url = image != null && image.ContainsKey("url") ? image["url"] as string : null;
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
            return new ImageMessage(engagement.JSON["image"] as Dictionary<string, object>);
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

        /// <summary>
        /// Draws the shim, the background and the buttons the image lists (its landscape layout, else
        /// its portrait one) as child objects named ImageMessageShim, ImageMessageBackground and
        /// ImageMessageButton1, 2, ...; each takes a click (a uGUI button).
        /// </summary>
        public void Show()
        {
            showing = true;
            Dictionary<string, object> layout = Dict(image, "layout");
            Dictionary<string, object> orientation = Dict(layout, "landscape") ?? Dict(layout, "portrait");
            Draw("ImageMessageShim", Dict(image, "shim"));
            Draw("ImageMessageBackground", Dict(orientation, "background"));
            List<object> buttons = orientation != null && orientation.ContainsKey("buttons") ? orientation["buttons"] as List<object> : null;
            for (int i = 0; buttons != null && i < buttons.Count; i++)
            {
                Draw("ImageMessageButton" + (i + 1), buttons[i] as Dictionary<string, object>);
            }
        }

        /// <summary>Stops showing and takes away what Show drew.</summary>
        public void Close()
        {
            showing = false;
            if (GameObject != null)
            {
                foreach (UnityEngine.Transform child in GameObject.transform)
                {
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }
        }

        private static Dictionary<string, object> Dict(Dictionary<string, object> parent, string key)
        {
            return parent != null && parent.ContainsKey(key) ? parent[key] as Dictionary<string, object> : null;
        }

        private void Draw(string name, Dictionary<string, object> element)
        {
            if (element == null)
            {
                return;
            }
            UnityEngine.GameObject go = new UnityEngine.GameObject(name);
            go.transform.SetParent(GameObject.transform, false);
            Dictionary<string, object> action = Dict(element, "action");
            string type = action != null && action.ContainsKey("type") ? action["type"] as string : null;
            go.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(() => Tap(type));
        }

        /// <summary>A tap: "none" (or no action) does nothing; "dismiss" raises OnDismiss, any other type ("link", "action") OnAction with that type; then the message closes.</summary>
        private void Tap(string type)
        {
            if (!showing || type == null || type == "none")
            {
                return;
            }
            Action<EventArgs> handler = type == "dismiss" ? OnDismiss : OnAction;
            if (handler != null)
            {
                handler(new EventArgs(type));
            }
            Close();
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

        /// <summary>What a tapped element of the message did: its action's type.</summary>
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
