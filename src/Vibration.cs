using UnityEngine;

namespace CalleRio
{
	public class Vibration : MonoBehaviour
	{
		public const int Light = 1;
		public const int Medium = 2;
		public const int Heavy = 3;

		private const float MinTimeBetweenVibrations = 0.05f;

#if !UNITY_IOS
		private AndroidJavaObject javaObject;
#endif
		private float theLastVibrationTime;

		public bool IsSupported
		{
            #if !UNITY_IOS
			get { return javaObject.Call<bool>("isSupported"); }
            #else
            get { return false; }
            #endif
		}

		public bool IsEnabled
		{
			get {
                #if !UNITY_IOS
                return IsSupported && Singleton<Toolbox>.Shared.Preferences.Vibration;
				#else
                return false;
                #endif
			}
		}

		private void Awake()
		{
            #if !UNITY_IOS
            using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
				AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				javaObject = new AndroidJavaObject ("com.pluszle.game.vibration.Vibration");
				javaObject.Call ("setContext", activity);	
            }
            #endif
		}

		public void Vibrate(int style)
		{
			if (!IsEnabled || Time.unscaledTime - theLastVibrationTime < MinTimeBetweenVibrations)
				return;

			theLastVibrationTime = Time.unscaledTime;
            #if !UNITY_IOS
			javaObject.Call("vibrate", style);
            #endif
		}
	}
}
