/*
 * Records whether three Android packages are installed. Start asks the native utility once, and
 * each asynchronous result sets the matching public flag. Other code reads the flags through
 * Instance, and each flag stays false until its result arrives.
 */
using UnityEngine;

public class AppPackageController : MonoBehaviour
{
	public static AppPackageController Instance;

	public bool IsFacebookMessengerInstalled;
	public bool IsFacebookInstalled;
	public bool IsWhatsAppInstalled;

	void Awake ()
	{
		Instance = this;
	}

	private void Start ()
	{
        AndroidNativeUtility.OnPackageCheckResult += HandleOnPackageCheckResult;
        SA_Singleton<AndroidNativeUtility>.Instance.CheckIsPackageInstalled("com.facebook.orca");
        SA_Singleton<AndroidNativeUtility>.Instance.CheckIsPackageInstalled("com.facebook.katana");
        SA_Singleton<AndroidNativeUtility>.Instance.CheckIsPackageInstalled("com.whatsapp");

	}

	private void HandleOnPackageCheckResult (AN_PackageCheckResult res)
	{
		// Results are matched by package name: a succeeded check sets the flag, a failed one
		// clears it, and unknown names are ignored.
		switch (res.packageName) {

		case "com.facebook.orca":
			if (res.IsSucceeded) {
				IsFacebookMessengerInstalled = true;
			} else {
				IsFacebookMessengerInstalled = false;
			}
			break;

		case "com.facebook.katana":
			if (res.IsSucceeded) {
				IsFacebookInstalled = true;
			} else {
				IsFacebookInstalled = false;
			}
			break;

		case "com.whatsapp":
			if (res.IsSucceeded) {
				IsWhatsAppInstalled = true;
			} else {
				IsWhatsAppInstalled = false;
			}
			break;
		}
	}

	private void HandleOnUrlCheckResultAction (ISN_CheckUrlResult result)
	{
		switch (result.url) {

		case "fb://":
			if (result.IsSucceeded) {
				IsFacebookInstalled = true;
			} else {
				IsFacebookInstalled = false;
			}
			break;

		case "whatsapp://":
			if (result.IsSucceeded) {
				IsWhatsAppInstalled = true;
			} else {
				IsWhatsAppInstalled = false;
			}
			break;
		}
	}
}
