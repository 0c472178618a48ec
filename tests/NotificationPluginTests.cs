/*
 * Tests of the plugin as a host joins it: the logging plugin and this one added to a GameObject,
 * frames run with the stand-in engine's frame call and the menu shown by a GameObject named Logo.
 * One test a job of shared/PROJECT.md first, then the rules that those jobs rest on.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ZenraTec.NotificationPlugin;
using Object = UnityEngine.Object;

namespace ZenraTec.Tests
{
    /// <summary>
    /// The plugin's state is static, so every test is in this one class, which xunit runs one
    /// test at a time; each loads the plugins in a new game folder and leaves no menu, queue,
    /// canvas or box behind.
    /// </summary>
    public class NotificationPluginTests : IDisposable
    {
        /// <summary>
        /// Relative to the current directory, which the constructor points at this test's folder,
        /// so it resolves to the same BepInEx/config/GUID.cfg that BaseUnityPlugin opens, but
        /// inside the test's own folder.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine("BepInEx", "config", NotificationPlugin.Guid + ".cfg");
        /// <summary>
        /// The default position and the one the tests pass to the longer overloads: x 960 is half
        /// the 1920-wide screen, and y is counted down from the top.
        /// </summary>
        private static readonly Vector2 TopCentre = new Vector2(960, 30);
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets a new empty temporary
        /// folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public NotificationPluginTests()
        {
            // This must come before Load, because the plugin opens its config by a relative path
            // when it is constructed. The current directory is shared by the whole process, which
            // is safe only because the tests run one at a time.
            Directory.SetCurrentDirectory(folder);
            // The folder has no config yet, so each key the plugin binds is written with its
            // default, and the BepInEx/config directory is created.
            Load();
        }

        public void Dispose()
        {
            // Whatever is still queued is drawn, then goes with the canvas.
            menuLoaded = true;
            // menuLoaded is already set, so this single frame's Update drains the queue.
            Engine.RunFrame();
            // The overloaded == makes an already destroyed canvas equal null, so it is not
            // destroyed twice. Destroying its GameObject also removes every box under it from the
            // scene.
            if (notificationCanvas != null)
            {
                Object.Destroy(notificationCanvas.gameObject);
            }
            foreach (string name in new[] { "Logo", "BepInEx_Manager" })
            {
                // Find returns only the first live match, and a test may leave more than one, such
                // as the second manager from a second Load. Destroy takes each match out of the
                // live list, so the loop ends.
                for (GameObject found; (found = GameObject.Find(name)) != null;)
                {
                    Object.Destroy(found);
                }
            }
            // Cleared after the frame above, so the next test starts with notifications queued
            // again.
            menuLoaded = false;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// What BepInEx does: the logging plugin first, then this one.
        /// </summary>
        private static void Load()
        {
            GameObject manager = new GameObject("BepInEx_Manager");
            // AddComponent runs Awake at once, so the logging plugin is in place before this
            // plugin's Awake runs on the next line.
            manager.AddComponent<LoggingPlugin>();
            manager.AddComponent<NotificationPlugin>();
        }

        /// <summary>
        /// Update finds Logo in one frame and drains the queue from the next on.
        /// </summary>
        private static void ShowMenu()
        {
            new GameObject("Logo");
            // After this frame, boxes appear only in a later frame, which is why the tests run
            // another after ShowNotification.
            Engine.RunFrame();
        }

        private static RectTransform[] Boxes()
        {
            Transform canvas = GameObject.Find("ZenraTec.NotificationCanvas")?.transform;
            // With no canvas, Range(0, 0) gives an empty array. Boxes come back in child order,
            // which is the order they were added.
            return Enumerable.Range(0, canvas?.childCount ?? 0).Select(i => (RectTransform)canvas.GetChild(i)).ToArray();
        }

        /// <summary>
        /// Each box holds its background as child 0, and the background holds the text object as
        /// its child 0.
        /// </summary>
        private static RectTransform Background(RectTransform box) => (RectTransform)box.GetChild(0);

        private static TextMeshProUGUI Label(RectTransform box) => Background(box).GetChild(0).GetComponent<TextMeshProUGUI>();

        [Fact]
        public void LoadWritesEachMissingKeyWithItsDefaultHandsOnTheLevelAndSaysItIsActive()
        {
            // The directory exists because the constructor's Load already saved defaults into it.
            // Only the level is given, so the second Load must fill in the other keys.
            File.WriteAllText(ConfigPath, "[Settings]\nDiagnostic Level = info\n");
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Load();
            // Restored before the asserts, so a failing assert cannot leave the console
            // redirected.
            Console.SetOut(console);

            Assert.Equal(LoggingPlugin.DiagnosticLevel.info, LoggingPlugin.GetLogLevel());
            Assert.Contains("Active. (Diagnostic Mode = info)", output.ToString());
            // The existing key stays first, and the missing keys follow in the order they were
            // bound. Save groups them by section and ends each section with a blank line. Colours
            // are stored as six hex digits without '#'.
            Assert.Equal(new[] { "[Settings]", "Diagnostic Level = info", "Notification Position = 960, 30", "Notification Size = 960, 30",
                                 "Notification Horizontal Alignment = Center", "Notification Vertical Alignment = Top", "Notification Text Size = 18",
                                 "Notification Border Width = 3", "", "[Colors]", "Notification Border Color = 505050",
                                 "Notification Background Color = FF4500", "Notification Text Color = 000000", "" },
                         File.ReadAllLines(ConfigPath));
        }

        [Fact]
        public void SettingsEditedInTheFileAreTheDefaultsAtTheNextLoad()
        {
            // Every key is given a value that differs from its default, so each assert below can
            // only pass if the file was read.
            File.WriteAllLines(ConfigPath, new[] { "[Settings]", "Diagnostic Level = debug", "Notification Position = 100, 200",
                                                   "Notification Size = 300, 40", "Notification Horizontal Alignment = Right",
                                                   "Notification Vertical Alignment = Bottom", "Notification Text Size = 24",
                                                   "Notification Border Width = 0", "[Colors]", "Notification Border Color = 0000FF",
                                                   "Notification Background Color = 00FF00", "Notification Text Color = FFFFFF" });
            Load();

            Assert.Equal(LoggingPlugin.DiagnosticLevel.debug, LoggingPlugin.GetLogLevel());
            Assert.Equal((new Vector2(100, 200), new Vector2(300, 40), HorizontalAlign.Right, VerticalAlign.Bottom, 24f, 0f),
                         (DEFAULT_POSITION, DEFAULT_SIZE, DEFAULT_HALIGN, DEFAULT_VALIGN, DEFAULT_NOTIFICATION_TEXT_SIZE, DEFAULT_NOTIFICATION_BORDER_SIZE));
            // 0000FF, 00FF00 and FFFFFF are read as channels from 0 to 1.
            Assert.Equal((new Color(0, 0, 1), new Color(0, 1, 0), new Color(1, 1, 1)),
                         (DEFAULT_NOTIFICATION_BORDER_COLOR, DEFAULT_NOTIFICATION_COLOR, DEFAULT_NOTIFICATION_TEXT_COLOR));
        }

        [Fact]
        public void EveryOverloadQueuesUntilTheMenuShowsInOrderAndANullTextIsNotStored()
        {
            Vector2 size = new Vector2(200, 30);
            Color blue = new Color(0, 0, 1);
            Assert.False(ShowNotification(null));
            Assert.True(ShowNotification("1"));
            Assert.True(ShowNotification("2", 5f));
            Assert.True(ShowNotification("3", 5f, 1f));
            Assert.True(ShowNotification("4", 5f, TopCentre, size, HorizontalAlign.Left, VerticalAlign.Top));
            Assert.True(ShowNotification("5", 5f, TopCentre, size, HorizontalAlign.Left, VerticalAlign.Top, blue, blue));
            Assert.True(ShowNotification("6", 5f, TopCentre, size, HorizontalAlign.Left, VerticalAlign.Top, blue, blue, 1f, blue));
            Assert.True(QueueNotification("7", 5f, TopCentre, size, HorizontalAlign.Left, VerticalAlign.Top, blue, blue, 1f, blue));
            // Two frames without a Logo must still show nothing, because every call so far was
            // only queued.
            Engine.RunFrame();
            Engine.RunFrame();
            Assert.Empty(Boxes());

            ShowMenu();
            // ShowMenu's frame only finds the menu. This frame draws all seven boxes, and they
            // must keep the order in which they were queued.
            Engine.RunFrame();
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7" }, Boxes().Select(box => Label(box).text));
        }

        [Fact]
        public void ShowDrawsABorderedBoxWithItsLabelOnTheOverlayCanvas()
        {
            ShowMenu();
            ShowNotification("Saved");
            Engine.RunFrame();

            Assert.Equal(RenderMode.ScreenSpaceOverlay, GameObject.Find("ZenraTec.NotificationCanvas").GetComponent<Canvas>().renderMode);
            RectTransform box = Assert.Single(Boxes());
            Assert.Equal("Notification", box.gameObject.name);
            // 80/255 is the 50 in the default border colour 505050, which tints the outer panel.
            Assert.Equal(new Color(80 / 255f, 80 / 255f, 80 / 255f), box.GetComponent<Image>().color);
            Assert.Equal(new Vector2(0.5f, 1f), box.pivot);
            // x 960 is the screen's centre, and y 30 from the top is 1050 from the bottom, 510
            // above the centre.
            Assert.Equal(new Vector2(0, 510), box.anchoredPosition);
            // 960 by 30 with a border of 3 on each side.
            Assert.Equal(new Vector2(966, 36), box.sizeDelta);

            RectTransform background = Background(box);
            Assert.Equal("NotificationBackground", background.gameObject.name);
            // The default background colour FF4500, taken channel by channel: FF is 1, 45 is
            // 69/255 and 00 is 0.
            Assert.Equal(new Color(1f, 69 / 255f, 0f), background.GetComponent<Image>().color);
            // The background is inset by the border width of 3 on every side.
            Assert.Equal((new Vector2(3, 3), new Vector2(-3, -3)), (background.offsetMin, background.offsetMax));

            TextMeshProUGUI label = Label(box);
            RectTransform textRect = (RectTransform)label.transform;
            Assert.Equal("NotificationText", label.gameObject.name);
            Assert.Equal(("Saved", new Color(0, 0, 0), 18f, FontStyles.Bold, TextWrappingModes.Normal, TextAlignmentOptions.Top),
                         (label.text, label.color, label.fontSize, label.fontStyle, label.textWrappingMode, label.alignment));
            // The text is inset 10 at the sides and 5 at the top and bottom.
            Assert.Equal((new Vector2(10, 5), new Vector2(-10, -5)), (textRect.offsetMin, textRect.offsetMax));
        }

        [Fact]
        public void EachNewBoxPushesTheBoxesOnScreenDownByItsOuterHeightPlusTenOnTheSameCanvas()
        {
            ShowMenu();
            ShowNotification("first");
            Engine.RunFrame();
            Canvas canvas = notificationCanvas;
            ShowNotification("second", 5f, TopCentre, new Vector2(300, 50), HorizontalAlign.Center, VerticalAlign.Top);
            Engine.RunFrame();

            // A second box goes on the same canvas rather than a new one.
            Assert.Same(canvas, notificationCanvas);
            // The older box "first" sits at index 0 and is pushed down by the new box's 50 + 2 × 3
            // border + 10 gap = 66, from 510 to 444.
            Assert.Equal(new[] { 510f - (50 + 2 * 3 + 10), 510f }, Boxes().Select(box => box.anchoredPosition.y));
        }

        [Fact]
        public void EachBoxLeavesAfterItsDurationInRealTimeAndANegativeOneCountsAsNone()
        {
            ShowMenu();
            ShowNotification("brief", 0.3f);
            ShowNotification("none", -1f);
            // Both are still shown after this frame, because a coroutine is resumed at the
            // earliest in the frame after it yielded.
            Engine.RunFrame();
            Assert.Equal(2, Boxes().Length);

            Engine.RunFrame();
            // A wait of zero seconds has passed by this frame, so "none" is gone.
            Assert.Equal("brief", Label(Assert.Single(Boxes())).text);

            // 400 ms is safely past the 0.3 s duration, measured on the real-time clock.
            Thread.Sleep(400);
            Engine.RunFrame();
            Assert.Empty(Boxes());
        }

        [Fact]
        public void TheLinesOverloadMakesA640WideBoxOfLinesTimesTheTextSize()
        {
            ShowMenu();
            ShowNotification("two lines", 5f, 2f);
            Engine.RunFrame();

            RectTransform box = Assert.Single(Boxes());
            // A width of 640 plus the default border of 3 on each side.
            Assert.Equal(640 + 6, box.sizeDelta.x);
            // The height is compared to 3 decimal places: 2 × 18 × 1.77777 = 63.99972, plus 6 for
            // the border, is about 70.
            Assert.Equal(2 * 18 * 1.77777 + 6, box.sizeDelta.y, 3);
        }

        [Theory]
        [InlineData(HorizontalAlign.Left, VerticalAlign.Top, 0f, 1f, TextAlignmentOptions.TopLeft)]
        [InlineData(HorizontalAlign.Center, VerticalAlign.Top, 0.5f, 1f, TextAlignmentOptions.Top)]
        [InlineData(HorizontalAlign.Right, VerticalAlign.Top, 1f, 1f, TextAlignmentOptions.TopRight)]
        [InlineData(HorizontalAlign.Left, VerticalAlign.Middle, 0f, 0.5f, TextAlignmentOptions.Left)]
        [InlineData(HorizontalAlign.Center, VerticalAlign.Middle, 0.5f, 0.5f, TextAlignmentOptions.Center)]
        [InlineData(HorizontalAlign.Right, VerticalAlign.Middle, 1f, 0.5f, TextAlignmentOptions.Right)]
        [InlineData(HorizontalAlign.Left, VerticalAlign.Bottom, 0f, 0f, TextAlignmentOptions.BottomLeft)]
        [InlineData(HorizontalAlign.Center, VerticalAlign.Bottom, 0.5f, 0f, TextAlignmentOptions.Bottom)]
        [InlineData(HorizontalAlign.Right, VerticalAlign.Bottom, 1f, 0f, TextAlignmentOptions.BottomRight)]
        public void ThePivotAndTheTextAlignmentFollowTheAlignments(HorizontalAlign horizontal, VerticalAlign vertical,
                                                                   float pivotX, float pivotY, TextAlignmentOptions alignment)
        {
            ShowMenu();
            ShowNotification("aligned", 5f, TopCentre, new Vector2(200, 30), horizontal, vertical);
            Engine.RunFrame();

            RectTransform box = Assert.Single(Boxes());
            // The pivot's x is 0, 0.5 and 1 for left, centre and right. Its y is 1, 0.5 and 0 for
            // top, middle and bottom.
            Assert.Equal(new Vector2(pivotX, pivotY), box.pivot);
            // The text takes the matching corner or edge option, and Center is used when both
            // alignments are central.
            Assert.Equal(alignment, Label(box).alignment);
        }

        [Fact]
        public void ANegativeBorderCountsAsNone()
        {
            Color blue = new Color(0, 0, 1);
            ShowMenu();
            ShowNotification("flat", 5f, TopCentre, new Vector2(200, 30), HorizontalAlign.Center, VerticalAlign.Top, blue, blue, -4f, blue);
            Engine.RunFrame();

            RectTransform box = Assert.Single(Boxes());
            // The size is exactly what was asked for, with nothing added for the border.
            Assert.Equal(new Vector2(200, 30), box.sizeDelta);
            Assert.Equal((Vector2.zero, Vector2.zero), (Background(box).offsetMin, Background(box).offsetMax));
        }
    }
}
