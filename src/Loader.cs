/*
 * Boots the game unless a GameDataManager already exists. It records the startup time and installs
 * a log hook that quits the app on any logged exception. It also keeps the screen awake, logs
 * device details and starts a coroutine. That coroutine shows the loading screen, loads the
 * Management scene additively and waits for NetworkManager to initialize plus one frame.
 * GameManager.isLoadingLevel stays true during that wait.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using System.Text;

public class Loader : MonoBehaviour
{
  public static float StartupTime;

  public static bool Running;
  /// <summary>
  /// Makes repeated setup calls add the handler only once.
  /// </summary>
  private static bool exceptionHandlingInitialized;

  public static void SetupExceptionHandling() {
    if (exceptionHandlingInitialized)
      return;
    exceptionHandlingInitialized = true;
    Application.logMessageReceived += OnLogError;
  }

  private static void OnLogError(string condition, string stackTrace, LogType type)
  {
    // Only exceptions quit the app, after they are logged with their stack trace; errors and
    // warnings pass through.
    if (type != LogType.Exception)
      return;
    UnityEngine.Debug.LogError((object) ("LOG_ERROR " + condition + "\n" + stackTrace));
    Application.Quit();
  }

  private void Awake()
  {
    // If a GameDataManager already exists, none of the startup work runs.
    if ((bool) (Object) GameDataManager.Instance)
      return;
    Loader.StartupTime = Time.realtimeSinceStartup;
    Loader.SetupExceptionHandling();
    // -1 is Unity's never-sleep value.
    Screen.sleepTimeout = -1;
    Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.BelowNormal;
    StringBuilder stringBuilder = new StringBuilder(256);
    stringBuilder.Append("LOG_INFO ");
    stringBuilder.Append("*** Gang of Pirates ***");
    stringBuilder.Append("\nDevice name: ").Append(SystemInfo.deviceName);
    stringBuilder.Append("\nDevice model: ").Append(SystemInfo.deviceModel);
    stringBuilder.Append("\nDevice type: ").Append((object) SystemInfo.deviceType);
    stringBuilder.Append("\nDevice unique id: ").Append(SystemInfo.deviceUniqueIdentifier);
    stringBuilder.Append("\nDevice OS: ").Append(SystemInfo.operatingSystem);
    stringBuilder.Append("\nDevice GPU name: ").Append(SystemInfo.graphicsDeviceName);
    stringBuilder.Append("\nDevice GPU vendor: ").Append(SystemInfo.graphicsDeviceVendor);
    UnityEngine.Debug.Log((object) stringBuilder.ToString());
    Loader.Running = false;
    this.OnAgeVerificationCriteriaMet();
  }

  private void OnAgeVerificationCriteriaMet()
  {
    // The coroutine sets Running, so a second call cannot start another routine while it is true.
    if (Loader.Running)
      return;
    this.StartCoroutine(this.LevelRoutine());
  }

  private IEnumerator LevelRoutine()
  {
    Stopwatch stopwatch;
    GameManager.isLoadingLevel = true;
    Loader.Running = true;
    GUIManager.Instance.ShowLoadingScreen();
    stopwatch = Stopwatch.StartNew();
    Application.LoadLevelAdditive("Management");
    while (!NetworkManager.m_Initialized)
      yield return (object) null;
    // Waits one extra frame after network initialization before clearing the loading flag.
    yield return (object) null;
    GameManager.isLoadingLevel = false;
  }
}
