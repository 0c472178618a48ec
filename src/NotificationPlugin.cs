/*
 * Queues notification requests from any caller and turns them into on-screen boxes once the game
 * has shown its menu. The ShowNotification overloads fill in configured defaults and pass
 * everything to QueueNotification, which only stores a request. Once a GameObject named Logo has
 * appeared, Update drains that queue every frame. ProcessNotification then builds a border panel,
 * an inset background and a TextMeshPro label on a shared overlay canvas. Each new box pushes
 * every box already shown down by its own height plus a gap, and a coroutine started on the plugin
 * instance destroys each box after its duration. Awake must run first, since it sets the defaults
 * and the instance the coroutines need.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BepInEx;
using BepInEx.Configuration;

namespace ZenraTec
{
    /// <summary>
    /// BepInEx will not load this plugin unless the logging plugin named here is present, and every
    /// LoggingPlugin call below relies on it.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("org.zenratec.plugins.logging", BepInDependency.DependencyFlags.HardDependency)]
    public class NotificationPlugin : BaseUnityPlugin
    {
        // Constants
        public const string Name = "Notification Plugin";
        public const string Guid = "org.zenratec.plugins.notification";
        public const string Version = "1.0.2.0";
        public const string Author = "ZenraTec";

        /// <summary>
        /// Chooses which side of the box sits at the requested position and where the text sits
        /// inside it; both switches in ProcessNotification treat any value not listed as the
        /// centre.
        /// </summary>
        public enum HorizontalAlign
        {
            Left,
            Center,
            Right
        }

        /// <summary>
        /// Top means the requested y is the box's upper edge, Bottom its lower edge and Middle its
        /// centre.
        /// </summary>
        public enum VerticalAlign
        {
            Top,
            Middle,
            Bottom
        }

        // Reference to instance of the plugin. Defined during the Awake() function called by Unity.
        // This can be used to find the component (for example to get a coroutine for the StartCoroutine() method.
        public static NotificationPlugin _self = null;

        // Notification Display

        public static bool menuLoaded = false;

        // Canvas and Canvas Panel

        public static Canvas notificationCanvas;
        /// <summary>
        /// Applied to each label only when not null; nothing shown here assigns it, so labels
        /// otherwise keep the font their TextMeshPro component starts with.
        /// </summary>
        public static TMP_FontAsset fontAsset;

        // Default Settings

        public static Vector2 DEFAULT_POSITION = new Vector2(Screen.currentResolution.width / 2, 30);
        /// <summary>
        /// These initial values only hold until Awake replaces them from the settings file; the
        /// three colours are overwritten through the out parameter of TryParseHtmlString.
        /// </summary>
        public static Vector2 DEFAULT_SIZE = new Vector2(640, 30);
        public static HorizontalAlign DEFAULT_HALIGN = HorizontalAlign.Center;
        public static VerticalAlign DEFAULT_VALIGN = VerticalAlign.Top;
        public static Color DEFAULT_NOTIFICATION_COLOR = new Color(1.0f, 0.27058823529411764705882352941176f, 0.0f);
        public static Color DEFAULT_NOTIFICATION_TEXT_COLOR = new Color(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Used as the font size of every label, since no request carries its own text size; the
        /// lines overload of ShowNotification also derives box height from it.
        /// </summary>
        public static float DEFAULT_NOTIFICATION_TEXT_SIZE = 18f;
        public static Color DEFAULT_NOTIFICATION_BORDER_COLOR = new Color(0.3f, 0.3f, 0.3f);
        /// <summary>
        /// Width in pixels of the frame drawn around the background; ProcessNotification clamps
        /// negative widths to zero.
        /// </summary>
        public static float DEFAULT_NOTIFICATION_BORDER_SIZE = 3f;

        // Internal Defaults

        private const float NOTIFICATION_GAP = 10f;
        /// <summary>
        /// Inner space between the background edge and the text; ProcessNotification puts x and w
        /// into offsetMin, and z and y, negated, into offsetMax.
        /// </summary>
        public static Vector4 textPadding = new Vector4(10, 5, 10, 5); // left, top, right, bottom

        // Private class members

        private static readonly Queue<NotificationRequest> requestedNotifications = new Queue<NotificationRequest>();
        /// <summary>
        /// Boxes currently on screen, in creation order. ProcessNotification shifts and prunes
        /// them, and HideAfterDelay removes each one when it expires. Requests wait in the queue
        /// above until Update finds the menu loaded.
        /// </summary>
        private static readonly List<NotificationItem> activeNotifications = new List<NotificationItem>();

        /// <summary>
        /// Ties a shown box to its root panel and RectTransform so it can be shifted and later
        /// destroyed; the Guid only labels it in log messages.
        /// </summary>
        private class NotificationItem
        {
            public Guid uniqueScriptId;
            public GameObject panel;
            public RectTransform rectTransform;
        }

        /// <summary>
        /// Holds every setting for one box between queueing and display; ProcessNotification reads
        /// it once and writes back a clamped border width.
        /// </summary>
        public class NotificationRequest
        {
            public string text;
            public float duration;
            public Vector2 position;
            public Vector2 size;
            public HorizontalAlign horizontalAlign;
            public VerticalAlign verticalAlign;

            public Color boxColor;
            public Color textColor;

            public float notificationBorderWidth;
            public Color notificationBorderColor;

            public NotificationRequest(string text, float duration, Vector2 position, Vector2 size,
                                       HorizontalAlign horizontalAlign, VerticalAlign verticalAlign,
                                       Color boxColor, Color textColor, float notificationBorderWidth, Color notificationBorderColor)
            {
                this.text = text;
                this.duration = duration;
                this.position = position;
                this.size = size;
                this.horizontalAlign = horizontalAlign;
                this.verticalAlign = verticalAlign;
                this.boxColor = boxColor;
                this.textColor = textColor;
                this.notificationBorderWidth = notificationBorderWidth;
                this.notificationBorderColor = notificationBorderColor;
            }
        }

        /// <summary>
        /// Runs once when Unity loads the plugin, before any Update, and sets the instance
        /// reference and the configured defaults that later ShowNotification calls read.
        /// </summary>
        private void Awake()
        {
            // HideAfterDelay is started with StartCoroutine on this instance, so
            // ProcessNotification needs this reference set.
            _self = this;

            LoggingPlugin.SetLogLevel(Config.Bind("Settings", "Diagnostic Level", LoggingPlugin.DiagnosticLevel.warning).Value);

            // Each Bind creates the setting in the plugin's config file with the given default if
            // absent and returns the stored value, replacing the field initialisers above.
            DEFAULT_POSITION = Config.Bind("Settings", "Notification Position", new Vector2(Screen.currentResolution.width / 2, 30)).Value;
            DEFAULT_SIZE = Config.Bind("Settings", "Notification Size", new Vector2(Screen.currentResolution.width / 2, 30)).Value;
            DEFAULT_HALIGN = Config.Bind("Settings", "Notification Horizontal Alignment", HorizontalAlign.Center).Value;
            DEFAULT_VALIGN = Config.Bind("Settings", "Notification Vertical Alignment", VerticalAlign.Top).Value;
            DEFAULT_NOTIFICATION_TEXT_SIZE = Config.Bind("Settings", "Notification Text Size", 18f).Value;
            DEFAULT_NOTIFICATION_BORDER_SIZE = Config.Bind("Settings", "Notification Border Width", 3f).Value;

            // Colours are stored as hex digits without a leading '#', so it is prepended before
            // parsing; the stored text "505050" becomes "#505050".
            ColorUtility.TryParseHtmlString("#" + Config.Bind("Colors", "Notification Border Color", "505050").Value, out DEFAULT_NOTIFICATION_BORDER_COLOR);
            ColorUtility.TryParseHtmlString("#" + Config.Bind("Colors", "Notification Background Color", "FF4500").Value, out DEFAULT_NOTIFICATION_COLOR);
            ColorUtility.TryParseHtmlString("#" + Config.Bind("Colors", "Notification Text Color", "000000").Value, out DEFAULT_NOTIFICATION_TEXT_COLOR);

            LoggingPlugin.LogInfo($"{this.GetType().AssemblyQualifiedName}: Active. (Diagnostic Mode = {LoggingPlugin.GetLogLevel()})");
        }

        /// <summary>
        /// Uses a five second duration and all configured defaults; like every overload it only
        /// queues the request, returning true unless queueing threw.
        /// </summary>
        public static bool ShowNotification(string text)
        {
            return QueueNotification(text,
                                     5f,
                                     DEFAULT_POSITION,
                                     DEFAULT_SIZE,
                                     DEFAULT_HALIGN,
                                     DEFAULT_VALIGN,
                                     DEFAULT_NOTIFICATION_COLOR,
                                     DEFAULT_NOTIFICATION_TEXT_COLOR,
                                     DEFAULT_NOTIFICATION_BORDER_SIZE,
                                     DEFAULT_NOTIFICATION_BORDER_COLOR);
        }

        public static bool ShowNotification(string text, float duration)
        {
            return QueueNotification(text,
                                     duration,
                                     DEFAULT_POSITION,
                                     DEFAULT_SIZE,
                                     DEFAULT_HALIGN,
                                     DEFAULT_VALIGN,
                                     DEFAULT_NOTIFICATION_COLOR,
                                     DEFAULT_NOTIFICATION_TEXT_COLOR,
                                     DEFAULT_NOTIFICATION_BORDER_SIZE,
                                     DEFAULT_NOTIFICATION_BORDER_COLOR);
        }

        /// <summary>
        /// Sizes the box for a number of text lines: width is fixed at 640 and height is lines
        /// times the text size times 1.77777, so 2 lines at size 18 give about 64 pixels before the
        /// border is added.
        /// </summary>
        public static bool ShowNotification(string text, float duration, float lines)
        {
            return QueueNotification(text,
                                     duration,
                                     DEFAULT_POSITION,
                                     new Vector2(640, lines * DEFAULT_NOTIFICATION_TEXT_SIZE * 1.77777f),
                                     DEFAULT_HALIGN,
                                     DEFAULT_VALIGN,
                                     DEFAULT_NOTIFICATION_COLOR,
                                     DEFAULT_NOTIFICATION_TEXT_COLOR,
                                     DEFAULT_NOTIFICATION_BORDER_SIZE,
                                     DEFAULT_NOTIFICATION_BORDER_COLOR);
        }

        public static bool ShowNotification(string text, float duration, Vector2 position, Vector2 size,
                                            HorizontalAlign horizontalAlign, VerticalAlign verticalAlign)
        {
            return QueueNotification(text,
                                     duration,
                                     position,
                                     size,
                                     horizontalAlign,
                                     verticalAlign,
                                     DEFAULT_NOTIFICATION_COLOR,
                                     DEFAULT_NOTIFICATION_TEXT_COLOR,
                                     DEFAULT_NOTIFICATION_BORDER_SIZE,
                                     DEFAULT_NOTIFICATION_BORDER_COLOR);
        }

        public static bool ShowNotification(string text, float duration, Vector2 position, Vector2 size,
                                            HorizontalAlign horizontalAlign, VerticalAlign verticalAlign,
                                            Color boxColor, Color textColor)
        {
            return QueueNotification(text,
                                     duration,
                                     position,
                                     size,
                                     horizontalAlign,
                                     verticalAlign,
                                     boxColor,
                                     textColor,
                                     DEFAULT_NOTIFICATION_BORDER_SIZE,
                                     DEFAULT_NOTIFICATION_BORDER_COLOR);
        }

        public static bool ShowNotification(string text, float duration, Vector2 position, Vector2 size,
                                            HorizontalAlign horizontalAlign, VerticalAlign verticalAlign,
                                            Color boxColor, Color textColor, float notificationBorderWidth, Color notificationBorderColor)
        {
            return QueueNotification(text,
                                     duration,
                                     position,
                                     size,
                                     horizontalAlign,
                                     verticalAlign,
                                     boxColor,
                                     textColor,
                                     notificationBorderWidth,
                                     notificationBorderColor);
        }

        /// <summary>
        /// Only records the request; nothing is drawn until Update dequeues it, so this may be
        /// called before the menu or the canvas exists.
        /// </summary>
        public static bool QueueNotification(string text, float duration, Vector2 position, Vector2 size,
                                             HorizontalAlign horizontalAlign, VerticalAlign verticalAlign,
                                             Color boxColor, Color textColor, float notificationBorderWidth, Color notificationBorderColor)
        {
            try
            {
                // A null text makes Replace throw here, before anything is enqueued, so the catch
                // returns false and no request is stored.
                LoggingPlugin.LogDebug($"Notification Message Queue: '{text.Replace("\r\n", "\\r\\n")}' for {duration} seconds at {position} size {size}");
                requestedNotifications.Enqueue(new NotificationRequest(text, duration, position, size, horizontalAlign, verticalAlign, boxColor, textColor, notificationBorderWidth, notificationBorderColor));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Called every frame by Unity; until the menu is detected it only searches for it, and
        /// afterwards it drains every waiting request in the same frame.
        /// </summary>
        private void Update()
        {
            LoggingPlugin.LogTrace($"Menu Loaded: {menuLoaded}, Queue Count: {requestedNotifications.Count}");
            if (menuLoaded)
            {
                // Requests are shown in queueing order; since each new box pushes earlier ones
                // down, the last one drained ends up at its requested position and the first
                // lowest.
                while (requestedNotifications.Count > 0)
                {
                    NotificationRequest request = requestedNotifications.Dequeue();
                    LoggingPlugin.LogDebug($"Notification Message Dequeue: '{request.text.Replace("\r\n", "\\r\\n")}' for {request.duration} seconds at {request.position} size {request.size}");
                    ProcessNotification(request);
                }
            }
            else
            {
                // GameObject.Find searches the scene by name every frame until a Logo object
                // appears; menuLoaded is never reset, so later frames skip this search.
                GameObject logo = GameObject.Find("Logo");
                if (logo != null)
                {
                    menuLoaded = true;
                }
                LoggingPlugin.LogTrace($"Reached Menu = {menuLoaded}");
            }
        }

        /// <summary>
        /// Builds one box from a request as three nested objects: a panel coloured as the border, a
        /// background inset by the border width, and a padded text label. It shifts existing boxes
        /// first, then places the new one at the requested screen point, records it and starts its
        /// expiry timer. Returns false only if no canvas could be obtained.
        /// </summary>
        public static bool ProcessNotification(NotificationRequest request)
        {
            LoggingPlugin.LogDebug($"Notification Message Processing: '{request.text.Replace("\r\n", "\\r\\n")}' for {request.duration} seconds at {request.position} size {request.size}");
            // The canvas is created on the first call and reused afterwards through the static
            // field.
            notificationCanvas = GetOrCreateNotificationCanvas();
            if (notificationCanvas == null)
            {
                LoggingPlugin.LogError("NotificationDisplay requires a Canvas.");
                return false;
            }

            RectTransform canvasRect = notificationCanvas.GetComponent<RectTransform>();
            // With the ConstantPixelSize scaler at factor 1 this is 1, so pixel sizes and canvas
            // units match; the pixel values below are divided by it so they stay in screen pixels
            // if the factor changes.
            float scaleFactor = notificationCanvas.scaleFactor;

            request.notificationBorderWidth = Mathf.Max(0f, request.notificationBorderWidth);
            // The border adds to the requested size on both sides: a 640 by 30 request with a 3
            // pixel border gives a 646 by 36 panel.
            float outerWidth = request.size.x + request.notificationBorderWidth * 2f;
            float outerHeight = request.size.y + request.notificationBorderWidth * 2f;

            // Every existing box moves down by the new box's full height plus the 10 pixel gap;
            // with the 36 pixel panel above and scale 1 that is 46 units, whatever size the older
            // boxes have.
            float verticalStep = (outerHeight + NOTIFICATION_GAP) / scaleFactor;

            // Runs backwards so RemoveAt does not skip the next entry; entries whose panel Unity
            // has already destroyed compare equal to null and are dropped instead of moved.
            for (int i = activeNotifications.Count - 1; i >= 0; i--)
            {
                var existing = activeNotifications[i];
                if (existing == null || existing.panel == null)
                {
                    activeNotifications.RemoveAt(i);
                    continue;
                }

                Vector2 shiftedPos = existing.rectTransform.anchoredPosition;
                shiftedPos.y -= verticalStep;

                existing.rectTransform.anchoredPosition = shiftedPos;
            }

            // The pivot is the point of the box placed on the requested position; Top with Center
            // puts the middle of the top edge there.
            float pivotX, pivotY;
            switch (request.horizontalAlign)
            {
                case HorizontalAlign.Left: pivotX = 0f; break;
                case HorizontalAlign.Right: pivotX = 1f; break;
                default: pivotX = 0.5f; break;
            }
            switch (request.verticalAlign)
            {
                case VerticalAlign.Top: pivotY = 1f; break;
                case VerticalAlign.Bottom: pivotY = 0f; break;
                default: pivotY = 0.5f; break;
            }

            // Text inside the box follows the same alignment as the box itself, with Middle giving
            // the plain Left, Center or Right options.
            TextAlignmentOptions textAlignment;
            switch (request.verticalAlign)
            {
                case VerticalAlign.Top:
                    switch (request.horizontalAlign)
                    {
                        case HorizontalAlign.Left: textAlignment = TextAlignmentOptions.TopLeft; break;
                        case HorizontalAlign.Right: textAlignment = TextAlignmentOptions.TopRight; break;
                        default: textAlignment = TextAlignmentOptions.Top; break;
                    }
                    break;
                case VerticalAlign.Bottom:
                    switch (request.horizontalAlign)
                    {
                        case HorizontalAlign.Left: textAlignment = TextAlignmentOptions.BottomLeft; break;
                        case HorizontalAlign.Right: textAlignment = TextAlignmentOptions.BottomRight; break;
                        default: textAlignment = TextAlignmentOptions.Bottom; break;
                    }
                    break;
                default:
                    switch (request.horizontalAlign)
                    {
                        case HorizontalAlign.Left: textAlignment = TextAlignmentOptions.Left; break;
                        case HorizontalAlign.Right: textAlignment = TextAlignmentOptions.Right; break;
                        default: textAlignment = TextAlignmentOptions.Center; break;
                    }
                    break;
            }

            // Requested positions count y down from the top of the screen, while Unity screen
            // points count up from the bottom, so y is flipped: on a 1080 pixel high screen, y 30
            // becomes 1050.
            Vector2 adjustedPosition = new Vector2(request.position.x, Screen.height - request.position.y);
            Vector2 localPoint;
            // The null camera is what a screen space overlay canvas takes; the local point is
            // relative to the canvas RectTransform's pivot and becomes the anchoredPosition of a
            // panel anchored at the centre.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, adjustedPosition, null, out localPoint);

            GameObject panel = new GameObject(
                "Notification",
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image));
            // Passing false keeps the new object's local values instead of preserving its world
            // position, so the layout set next is taken as given.
            panel.transform.SetParent(notificationCanvas.transform, false);

            RectTransform containerRectTransform = panel.GetComponent<RectTransform>();
            containerRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            containerRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            containerRectTransform.pivot = new Vector2(pivotX, pivotY);
            containerRectTransform.anchoredPosition = localPoint;
            containerRectTransform.sizeDelta = new Vector2(outerWidth / scaleFactor, outerHeight / scaleFactor);

            // The panel's own image is the border colour; the background child is drawn over it
            // and inset by the border width, so only a frame of that colour shows. raycastTarget
            // false keeps notifications from catching clicks.
            Image outerImage = panel.GetComponent<Image>();
            outerImage.color = request.notificationBorderColor;
            outerImage.raycastTarget = false;

            GameObject background = new GameObject(
                "NotificationBackground",
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image));
            background.transform.SetParent(panel.transform, false);

            RectTransform backgroundRectTransform = background.GetComponent<RectTransform>();
            // Anchors stretched to the parent's corners make the offsets act as insets from each
            // panel edge.
            backgroundRectTransform.anchorMin = Vector2.zero;
            backgroundRectTransform.anchorMax = Vector2.one;
            backgroundRectTransform.pivot = new Vector2(0.5f, 0.5f);

            // With border 3 and scale 1 the background is pulled in 3 units on every side; with
            // border 0 it covers the panel entirely.
            float borderInset = request.notificationBorderWidth / scaleFactor;
            backgroundRectTransform.offsetMin = new Vector2(borderInset, borderInset);
            backgroundRectTransform.offsetMax = new Vector2(-borderInset, -borderInset);

            Image backgroundImage = background.GetComponent<Image>();
            backgroundImage.color = request.boxColor;
            backgroundImage.raycastTarget = false;

            GameObject textObject = new GameObject(
                "NotificationText",
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(TextMeshProUGUI));
            textObject.transform.SetParent(background.transform, false);

            RectTransform textRect = textObject.GetComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.pivot = new Vector2(0.5f, 0.5f);

            // offsetMin holds the left and bottom insets and offsetMax the negated right and top
            // ones, so with the default padding the text area sits 10 units in from the sides and
            // 5 from the top and bottom.
            textRect.offsetMin = new Vector2(
                textPadding.x / scaleFactor,
                textPadding.w / scaleFactor);

            textRect.offsetMax = new Vector2(
                -textPadding.z / scaleFactor,
                -textPadding.y / scaleFactor);

            TextMeshProUGUI text = textObject.GetComponent<TextMeshProUGUI>();
            if (fontAsset != null)
            {
                text.font = fontAsset;
            }
            // Wrapping breaks long lines at the box width, and Overflow mode lets extra lines
            // extend past the background instead of being cut off.
            text.fontSize = DEFAULT_NOTIFICATION_TEXT_SIZE;
            text.fontStyle = FontStyles.Bold;
            text.color = request.textColor;
            text.text = request.text;
            text.textWrappingMode = TextWrappingModes.Normal;
            text.overflowMode = TextOverflowModes.Overflow;
            text.alignment = textAlignment;
            text.raycastTarget = false;

            // The item is added only after the shift loop, so the new box is not moved by its own
            // arrival.
            NotificationItem item = new NotificationItem();
            item.uniqueScriptId = System.Guid.NewGuid();
            item.panel = panel;
            item.rectTransform = containerRectTransform;
            activeNotifications.Add(item);
            LoggingPlugin.LogDebug($"Notification {item.uniqueScriptId} added.");

            // Negative durations are clamped to zero before the timer starts.
            _self.StartCoroutine(HideAfterDelay(item, Mathf.Max(0f, request.duration)));

            return true;
        }

        /// <summary>
        /// Maps an alignment pair to a TextMeshPro alignment the same way as the inline switch in
        /// ProcessNotification, returning Center for any value outside the enums.
        /// </summary>
        private static TextAlignmentOptions GetTextAlignment(HorizontalAlign horizontal, VerticalAlign vertical)
        {
            switch (vertical)
            {
                case VerticalAlign.Top:
                    switch (horizontal)
                    {
                        case HorizontalAlign.Left: return TextAlignmentOptions.TopLeft;
                        case HorizontalAlign.Center: return TextAlignmentOptions.Top;
                        case HorizontalAlign.Right: return TextAlignmentOptions.TopRight;
                    }
                    break;

                case VerticalAlign.Middle:
                    switch (horizontal)
                    {
                        case HorizontalAlign.Left: return TextAlignmentOptions.Left;
                        case HorizontalAlign.Center: return TextAlignmentOptions.Center;
                        case HorizontalAlign.Right: return TextAlignmentOptions.Right;
                    }
                    break;

                case VerticalAlign.Bottom:
                    switch (horizontal)
                    {
                        case HorizontalAlign.Left: return TextAlignmentOptions.BottomLeft;
                        case HorizontalAlign.Center: return TextAlignmentOptions.Bottom;
                        case HorizontalAlign.Right: return TextAlignmentOptions.BottomRight;
                    }
                    break;
            }

            return TextAlignmentOptions.Center;
        }

        /// <summary>
        /// Returns the shared canvas, creating it on the first call as a screen space overlay
        /// canvas that is kept across scene loads.
        /// </summary>
        private static Canvas GetOrCreateNotificationCanvas()
        {
            if (notificationCanvas != null)
            {
                LoggingPlugin.LogDebug("Notification canvas reused.");
                return notificationCanvas;
            }

            GameObject canvasGameObject = new GameObject("ZenraTec.NotificationCanvas");
            // Keeps the canvas and every box under it alive when the game loads another scene, so
            // the static reference stays usable after the menu scene.
            DontDestroyOnLoad(canvasGameObject);

            notificationCanvas = canvasGameObject.AddComponent<Canvas>();
            notificationCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Override sorting with order 32767 draws this canvas above any canvas with a lower
            // sorting order.
            notificationCanvas.overrideSorting = true;
            notificationCanvas.sortingOrder = 32767;

            CanvasScaler canvasScaler = canvasGameObject.AddComponent<CanvasScaler>();
            // ConstantPixelSize with factor 1 keeps one canvas unit equal to one screen pixel,
            // which the size and position arithmetic in ProcessNotification relies on.
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            canvasScaler.scaleFactor = 1f;
            canvasScaler.referencePixelsPerUnit = 100;

            // A raycaster is added, but every image and label made here has raycastTarget off, so
            // the boxes do not block input.
            canvasGameObject.AddComponent<GraphicRaycaster>();
            LoggingPlugin.LogDebug("Notification canvas successfully created.");

            return notificationCanvas;
        }

        /// <summary>
        /// Waits for the duration, then takes the box off the active list before destroying it, so
        /// later shifts never reach a panel that is being removed.
        /// </summary>
        private static IEnumerator HideAfterDelay(NotificationItem item, float duration)
        {
            LoggingPlugin.LogDebug($"Starting notification {item.uniqueScriptId} duration for {duration} seconds");
            // Real-time waiting keeps the countdown running while the game's time scale is changed
            // or set to zero.
            yield return new WaitForSecondsRealtime(duration);

            activeNotifications.Remove(item);
            // The check skips panels Unity has already destroyed elsewhere, which then compare
            // equal to null.
            if (item.panel != null)
            {
                Destroy(item.panel);
            }
            LoggingPlugin.LogDebug($"Notification {item.uniqueScriptId} removed.");
        }
    }
}
