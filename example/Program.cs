/*
 * The start, playing the host's part and no more: BepInEx adds the logging plugin and then this
 * plugin to one GameObject, a calling plugin queues each command-line argument, and the game runs
 * frames at about 60 a second and shows its menu (a GameObject named Logo) after a few. Each time
 * the boxes on the notification canvas change, they are printed; the program ends once the menu
 * has shown and no box is left.
 */
using System;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZenraTec;

GameObject manager = new GameObject("BepInEx_Manager");
manager.AddComponent<LoggingPlugin>();
manager.AddComponent<NotificationPlugin>();

foreach (string text in args)
{
    NotificationPlugin.ShowNotification(text);
}

string shown = "";
for (int frame = 1; ; frame++)
{
    if (frame == 5)
    {
        new GameObject("Logo");
    }
    // Once the menu was seen before this frame, this frame's Update has drained the queue.
    bool drained = NotificationPlugin.menuLoaded;
    Engine.RunFrame();

    string boxes = Describe(GameObject.Find("ZenraTec.NotificationCanvas"));
    if (boxes != shown)
    {
        Console.Write($"Frame {frame}:\n{(boxes == "" ? "  no box\n" : boxes)}");
        shown = boxes;
    }
    if (drained && boxes == "")
    {
        break;
    }
    Thread.Sleep(16);
}

// One line for each box, from the panel, its background and its label.
static string Describe(GameObject canvas)
{
    StringBuilder lines = new StringBuilder();
    for (int i = 0; canvas != null && i < canvas.transform.childCount; i++)
    {
        RectTransform panel = (RectTransform)canvas.transform.GetChild(i);
        RectTransform background = (RectTransform)panel.GetChild(0);
        TextMeshProUGUI label = background.GetChild(0).GetComponent<TextMeshProUGUI>();
        lines.AppendLine($"  '{label.text}' pivot {panel.pivot} at {panel.anchoredPosition} size {panel.sizeDelta} border {background.offsetMin.x}"
            + $" colour {Hex(panel.GetComponent<Image>().color)} box {Hex(background.GetComponent<Image>().color)} text {Hex(label.color)} aligned {label.alignment}");
    }
    return lines.ToString();
}

static string Hex(Color color) => $"#{(int)Math.Round(color.r * 255):X2}{(int)Math.Round(color.g * 255):X2}{(int)Math.Round(color.b * 255):X2}";
