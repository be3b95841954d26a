/*
 * Hooks Unity's log and, for each error or exception, spawns a short-lived object whose Start
 * throws a LogErrorToCloud exception carrying the original message and stack trace.
 */
using UnityEngine;

namespace SOLRETOR {
public class LogErrorToCloudSender : MonoBehaviour {
    
    static void Do(string message, string stackTrace, LogType type) {
		if(type == LogType.Error || type == LogType.Exception) {
			if(CheckCanSend(message)) {
				var go = new GameObject("LogErrorToCloudSender");
				var sender = go.AddComponent<LogErrorToCloudSender>();
				sender.message = message;
				sender.stackTrace = stackTrace;
			}
        }
    }

	private string message;	
	private string stackTrace;

	public static void Setup() {
		// Removing first keeps repeated Setup calls from subscribing the handler twice.
		Application.logMessageReceived -= Do;
		Application.logMessageReceived += Do;
	}

	void Start() {
		Destroy(this.gameObject);
		if(CheckCanSend(message)) {
			// Destroy takes effect after the frame, so the throw still runs; Unity logs it with
			// the LogErrorToCloud type name in the message, which CheckCanSend rejects, so it
			// spawns no further sender.
			throw new LogErrorToCloud(message, stackTrace);
		}
	}

	private static bool CheckCanSend(string message) {
		return message != null && !message.Contains("LogErrorToCloud");
	}
   
}

}
