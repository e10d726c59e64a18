using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;
using System.Linq;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", 
	"CA1724:TypeNamesShouldNotMatchNamespaces")]
public static class Helpers
{
	//Helper field to avoid loading default avatar over and over from resources
	public static Sprite DefaultAvatar;
	private static StringBuilder timeString = new StringBuilder(50);

	public static Vector3 Vector2ToVector3 (Vector2 vector2)
	{
		return new Vector3 (vector2.x, 0, vector2.y);
	}

	public static Vector2 Vector3ToVector2 (Vector3 vector3)
	{
		return new Vector2 (vector3.x, vector3.z);
	}

	/* Returns the given time as unixTimestamp  */
	public static int UnixTimestampFromDateTime (DateTime dateTime)
	{
		Int64 retval = (dateTime.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond;
		return (int)retval;
	}

	/// <summary>
	/// Seconds since the Unix epoch, counted like UnixTimestampFromDateTime but without the int
	/// limit.
	/// </summary>
	public static long TotalSeconds (this DateTime dateTime)
	{
		return (dateTime.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond;
	}

	public static DateTime TimeFromUnixTimestamp(int unixTimestamp){

		DateTime epochSpoch = new DateTime (1970, 1, 1);
		Int64 retval = unixTimestamp * TimeSpan.TicksPerSecond;
		DateTime dateTime = new DateTime(epochSpoch.Ticks + retval);

		return dateTime;
	}

	public static string GetDurationAsString (int sec)
	{
		TimeSpan timeSpan = new TimeSpan (0, 0, 0, sec);

		return timeSpan.ToString ();
	}

	public static string GetTimeStringFromSeconds(int seconds, bool showZeros = true)
	{
		int minutes = Mathf.FloorToInt (seconds / 60f);
		int hours = minutes / 60;
		int days = hours / 24;

		if (seconds < 0) {
			seconds = 0;
		}

		timeString.Length = 0;

		if (days > 0) {
			hours = hours % 24;
			timeString.Append (days);
			timeString.Append ("d ");

			if (hours != 0 || showZeros) {
				timeString.Append (hours);
				timeString.Append ("h");
			}

			return timeString.ToString ();
		}

		if (hours > 0) {
			timeString.Append (hours);
			timeString.Append ("h ");

			if ((Mathf.CeilToInt (minutes - (hours * 60))) != 0 || showZeros) {
				timeString.Append (Mathf.CeilToInt (minutes - (hours * 60)));
				timeString.Append ("m");
			}

			return timeString.ToString ();
		}

		if (minutes > 0) {
			timeString.Append (minutes);
			timeString.Append ("m ");

			if ((Mathf.FloorToInt (seconds - (minutes * 60))) != 0 || showZeros) {
				timeString.Append (Mathf.FloorToInt (seconds - (minutes * 60)));
				timeString.Append ("s");
			}

			return timeString.ToString ();
		}

		if (seconds / 60 < 1) {
			timeString.Append (seconds);
			timeString.Append ("s");

			return timeString.ToString ();
		}

		timeString.Append (minutes);
		timeString.Append ("m");

		return timeString.ToString ();
	}

	public static string GetShortTimeStringFromSeconds(int seconds, bool showZeros = true)
	{
		int minutes = Mathf.FloorToInt (seconds / 60f);
		int hours = minutes / 60;
		int days = hours / 24;

		if (seconds < 0) {
			seconds = 0;
		}


		timeString.Length = 0;

		if (days > 0) {
			timeString.Append (days + 1);
			timeString.Append ("d ");

			return timeString.ToString ();
		}

		if (hours > 0) {
			timeString.Append (hours + 1);
			timeString.Append ("h ");

			return timeString.ToString ();
		}

		if (minutes > 0) {
			timeString.Append (minutes);
			timeString.Append ("m ");

			return timeString.ToString ();
		}

		if (seconds / 60 < 1) {
			timeString.Append (seconds);
			timeString.Append ("s");

			return timeString.ToString ();
		}

		timeString.Append (minutes);
		timeString.Append ("m");

		return timeString.ToString ();
	}

	public static string GetBattleTimeStringFromSeconds(int seconds)
	{
		int minutes = Mathf.FloorToInt (seconds / 60f);

		if (seconds < 0) {
			seconds = 0;
		}

		timeString.Length = 0;

		if (minutes > 0) {
			if (minutes < 10) {
				timeString.Append (0);
			}
			
			timeString.Append (minutes);
			timeString.Append (":");

			if ((Mathf.FloorToInt (seconds - (minutes * 60))) != 0) {
				int seconds2 = Mathf.FloorToInt(seconds - (minutes * 60));

				if(seconds2 < 10) {
					timeString.Append("0");
				}

				timeString.Append(seconds2);
			} else {
				timeString.Append ("00");
			}

			return timeString.ToString ();
		}

		if (seconds / 60 < 1) {
			timeString.Append ("00:");

			int seconds2 = Mathf.FloorToInt(seconds - (minutes * 60));

			if(seconds2 < 10) {
				timeString.Append("0");
			}

			timeString.Append(seconds2);

			return timeString.ToString ();
		}

		timeString.Append (minutes);
		timeString.Append (":00");

		return timeString.ToString ();
	}

	public static float FXLinear(float x, float xMin, float xMax ,float yMin, float yMax, bool clampBetweenAreaOfY = false) {
		float resultY = (yMax - yMin) / (xMax - xMin) * (x - xMin) + yMin;
		
		if (clampBetweenAreaOfY) {
			if (yMin < yMax){
				return Mathf.Clamp(resultY, yMin, yMax);
			}
				
			return Mathf.Clamp(resultY, yMax, yMin);
		}
		
		return resultY;
	}

	public static IEnumerator LoadImage(SpriteRenderer playerAvatarSprite, string url = "") {
		if (!String.IsNullOrEmpty (url)) {
			// FileCheck if image is cached:
			string hash = GetUrlHash(url);
			var fi = new FileInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + hash);
			if (fi.Exists) {
				// image is already cached, check age of cached file
				// maximum age: two days, afterwards request new image
				if (fi.CreationTime.AddDays(2) > DateTime.Now) {
					var loadImage = new WWW ("file://" + Application.persistentDataPath + Path.DirectorySeparatorChar + hash);
					yield return loadImage;

					if (string.IsNullOrEmpty (loadImage.error) && loadImage.bytes.Count () > 100) {
						playerAvatarSprite.sprite = Sprite.Create (loadImage.texture, new Rect (0, 0, loadImage.texture.width, loadImage.texture.height), new Vector2 (0.5f, 0.5f));
						yield break;
					}
				}
			}

			WWW wwwRequestUserAvatar = new WWW (url);
			yield return wwwRequestUserAvatar;

			if (url.Contains ("http")) {
				if (string.IsNullOrEmpty (wwwRequestUserAvatar.error) && wwwRequestUserAvatar.bytes.Count () > 100) {
					File.WriteAllBytes (Application.persistentDataPath + Path.DirectorySeparatorChar + hash, wwwRequestUserAvatar.bytes);
					//Texture2D, width, height, rect, pivot

					playerAvatarSprite.sprite = Sprite.Create (wwwRequestUserAvatar.texture, new Rect (0, 0, wwwRequestUserAvatar.texture.width, wwwRequestUserAvatar.texture.height), new Vector2 (0.5f, 0.5f));
				} else {
					playerAvatarSprite.sprite = GetDefaultAvatar ();
				}
			} else {
				Sprite loadedSprite = Resources.Load<Sprite> ("Bots/" + url);

				if (loadedSprite == null) {
					loadedSprite = GetDefaultAvatar ();
				}

				playerAvatarSprite.sprite = loadedSprite;
			}
		} else {
			playerAvatarSprite.sprite = GetDefaultAvatar ();
		}
	}

	public static IEnumerator LoadImage(UnityEngine.UI.Image playerAvatarSprite, string url = "") {
		if (!String.IsNullOrEmpty (url)) {
			// FileCheck if image is cached:
			string hash = GetUrlHash(url);
			var fi = new FileInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + hash);
			if (fi.Exists) {
				// image is already cached, check age of cached file
				// maximum age: two days, afterwards request new image
				if (fi.CreationTime.AddDays(2) > DateTime.Now) {
					var loadImage = new WWW ("file://" + Application.persistentDataPath + Path.DirectorySeparatorChar + hash);
					yield return loadImage;

					if (string.IsNullOrEmpty (loadImage.error) && loadImage.bytes.Count () > 100) {
						playerAvatarSprite.sprite = Sprite.Create (loadImage.texture, new Rect (0, 0, loadImage.texture.width, loadImage.texture.height), new Vector2 (0.5f, 0.5f));
						yield break;
					}
				}
			}

			WWW wwwRequestUserAvatar = new WWW (url);
			yield return wwwRequestUserAvatar;

			if (url.Contains ("http")) {
				if (string.IsNullOrEmpty (wwwRequestUserAvatar.error) && wwwRequestUserAvatar.bytes.Count () > 100) {
					File.WriteAllBytes (Application.persistentDataPath + Path.DirectorySeparatorChar + hash, wwwRequestUserAvatar.bytes);
					//Texture2D, width, height, rect, pivot

					playerAvatarSprite.sprite = Sprite.Create (wwwRequestUserAvatar.texture, new Rect (0, 0, wwwRequestUserAvatar.texture.width, wwwRequestUserAvatar.texture.height), new Vector2 (0.5f, 0.5f));
				} else {
					playerAvatarSprite.sprite = GetDefaultAvatar ();
				}
			} else {
				Sprite loadedSprite = Resources.Load<Sprite> ("Bots/" + url);

				if (loadedSprite == null) {
					loadedSprite = GetDefaultAvatar ();
				}

				playerAvatarSprite.sprite = loadedSprite;
			}
		} else {
			playerAvatarSprite.sprite = GetDefaultAvatar ();
		}
	}

	public static string GetUrlHash(string url) {
		return url.GetHashCode().ToString("X8");
	}

	public static Sprite GetDefaultAvatar() {
		if (DefaultAvatar == null) {
			DefaultAvatar = Resources.Load<Sprite> ("Avatars/iconAvatarDefault");
		}

		return DefaultAvatar;
	}

	public static void ClearSlot (GameObject slot)
	{
		foreach (Transform child in slot.transform) {
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	internal static string GetUniqueID() {
		string maskedUdidHash = String.Empty;

		if (PlayerPrefs.HasKey ("MaskedUdidHash")) {
			if (PlayerPrefs.GetString ("MaskedUdidHash") == String.Empty) {
				maskedUdidHash = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue).ToString();
				PlayerPrefs.SetString("MaskedUdidHash", maskedUdidHash);
				PlayerPrefs.Save ();
			} else {
				maskedUdidHash = PlayerPrefs.GetString ("MaskedUdidHash");
			}
		} else {
			maskedUdidHash = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue).ToString();
			PlayerPrefs.SetString("MaskedUdidHash", maskedUdidHash);
			PlayerPrefs.Save ();
		}

		return maskedUdidHash;
	}

	public static bool IsWidescreen() {
		return (float)Screen.width / (float)Screen.height > 1.51f;
	}

	public static Vector2 AdjustPositionToScreenScale (Vector2 pos)
	{
		if (IsWidescreen()) {
			return new Vector2 (pos.x / Screen.width * 800f, pos.y / Screen.height * 480f);
		} else {
			return new Vector2 (pos.x / Screen.width * 800f, pos.y / Screen.height * 600f);
		}
	}

	public static float GetScreenAspect() {
		return (float)Screen.width / (float)Screen.height;
	}

	public static bool IsTablet() {
		float deviceWidthInches = Mathf.Pow (Screen.width / Screen.dpi, 2);

		float deviceHeightInches = Mathf.Pow (Screen.height / Screen.dpi, 2);

		float diagonalInInches = Mathf.Sqrt (deviceWidthInches + deviceHeightInches);
		
		return diagonalInInches >= 6f;
	}

	public static string GetBundleVersion() {
		string projectVersion = TrackedBundleVersion.Instance.current.version;

		return projectVersion;
	}

	public static string GetBundleVersionCode() {
		string versionCode = string.Empty;

		#if UNITY_ANDROID
		AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

		AndroidJavaObject currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getPackageManager");

		string packageName = currentActivity.Call<string>("getPackageName");

		AndroidJavaObject packageInfo = context.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);

		versionCode = packageInfo.Get<int>("versionCode").ToString();
		#endif

		return versionCode;
	}

	public static float GetPhotonServerTime() {
		return (float) PhotonNetwork.ServerTimestamp / 1000;
	}

	public static int[] GetIndexOfNRandomMembers(int listSize, int amountToPick, int seed) {
		if (amountToPick > listSize) {
			return null;
		}

		int[] resultIndexes = new int[amountToPick];

		List<int> membersInList = new List<int> ();

		for (int i = 0; i < listSize; i++) {
			membersInList.Add (i);
		}

		int pickedIndex = 0;

		do {
			System.Random pickingRandom = new System.Random (seed);

			int randomIndexToPicked = pickingRandom.Next(0, membersInList.Count);

			resultIndexes [pickedIndex] = membersInList [randomIndexToPicked];

			membersInList.Remove (resultIndexes [pickedIndex]);

			pickedIndex++;
		} while(pickedIndex < amountToPick);

		return resultIndexes;
	}

	public static int PickRandomMemberIndexWithProbability<T>(List<T> members, List<int> probabilities) {
		List<int> probabilitiesCopy = new List<int> ();

		foreach (var item in probabilities) {
			probabilitiesCopy.Add (item);
		}

		if (members.Count != probabilities.Count) {
			DebugController.LogWarning ("Length of members and probabilities has to be equal!");
			return -1;
		}

		if (probabilitiesCopy.Sum() != 100) {
			DebugController.LogWarning ("Sum of probabilities has to be 100!");
			return -1;
		}

		bool optimise = true;

		foreach (var item in probabilitiesCopy) {
			if ((item % 10) != 0) {
				optimise = false;
			}
		}

		if (optimise) {
			for (int i = 0; i < probabilitiesCopy.Count; i++) {
				probabilitiesCopy [i] = probabilitiesCopy [i] / 10;
			}
		}

		List<int> list = new List<int> ();

		for (int i = 0; i < probabilitiesCopy.Count; i++) {
			for (int j = 0; j < probabilitiesCopy[i]; j++) {
				list.Add (i);
			}
		}

		Shuffle (list);

		return list[UnityEngine.Random.Range (0, list.Count)];
	}

	public static void Shuffle<T>(this IList<T> list)
	{
		System.Random rng = new System.Random();

		int n = list.Count;

		while (n > 1) {
			n--;

			int k = rng.Next(n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	/// <summary>
	/// Intersection of the line p1-p2 with the line p3-p4. linesIntersect is false for parallel
	/// lines, and then every point is NaN. segmentsIntersect tells whether the crossing lies on
	/// both segments; closeP1 and closeP2 are the points of each segment nearest to it.
	/// </summary>
	public static void FindIntersection (Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out bool linesIntersect, out bool segmentsIntersect, out Vector2 intersection, out Vector2 closeP1, out Vector2 closeP2)
	{
		Vector2 direction12 = p2 - p1;
		Vector2 direction34 = p4 - p3;
		Vector2 offset13 = p3 - p1;

		float denominator = direction12.x * direction34.y - direction12.y * direction34.x;
		if (Mathf.Abs (denominator) < float.Epsilon) {
			linesIntersect = false;
			segmentsIntersect = false;
			intersection = new Vector2 (float.NaN, float.NaN);
			closeP1 = intersection;
			closeP2 = intersection;
			return;
		}

		// t1 and t2 are the crossing's positions along each segment: 0 at its start, 1 at its end.
		float t1 = (offset13.x * direction34.y - offset13.y * direction34.x) / denominator;
		float t2 = (offset13.x * direction12.y - offset13.y * direction12.x) / denominator;

		linesIntersect = true;
		intersection = p1 + direction12 * t1;
		segmentsIntersect = t1 >= 0f && t1 <= 1f && t2 >= 0f && t2 <= 1f;

		closeP1 = p1 + direction12 * Mathf.Clamp01 (t1);
		closeP2 = p3 + direction34 * Mathf.Clamp01 (t2);
	}

	public static bool In2dCircle (Vector3 point, Vector3 circleCenter, float radius)
	{
		float tmpSum = (circleCenter.x - point.x) * (circleCenter.x - point.x) + (circleCenter.z - point.z) * (circleCenter.z - point.z);

		return tmpSum < radius * radius;
	}

	public static bool RollTwoFaceDiceWithChance (float chanceForSideA)
	{
		float randomValue = UnityEngine.Random.Range (0.0f, 1.0f);

		float upperBound = randomValue + (chanceForSideA / 2);
		float lowerBound = randomValue - (chanceForSideA / 2);

		if (upperBound > 1.0f) {
			upperBound = 1.0f;
			lowerBound = upperBound - chanceForSideA;
		}

		if (lowerBound < 0.0f) {
			upperBound = chanceForSideA;
			lowerBound = 0.0f;
		}

		float rollValue = UnityEngine.Random.Range (0.0f, 1.0f);

		return (lowerBound <= rollValue && rollValue <= upperBound);
	}
}
