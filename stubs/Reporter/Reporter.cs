// Stand-in for the "Log Viewer" asset (Reporter, ReporterMessageReceiver): in-game log viewer components; the game only
// enables them in non-release builds. Logs already go to the console, so they hold nothing.
using UnityEngine;

public class Reporter : MonoBehaviour
{
}

public class ReporterMessageReceiver : MonoBehaviour
{
}
