// Stand-ins for small UI plug-ins: the CustomUiElements sliders, NativePicker (the host picks the
// time), UnitySlippyMap's map and its input (the host places the pin), and ScrollSnapRect.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CustomUiElements
{
	/// <summary>Two handles, child 0 (minimum) and child 1 (maximum); each frame their indicator Texts show their values.</summary>
	public class MinMaxSlider : MonoBehaviour
	{
		public float MinimumValue;
		public float MaximumValue;
		public Text MinimumIndicator;
		public Text MaximumIndicator;

		void Update()
		{
			MinimumIndicator.text = Math.Round(transform.GetChild(0).GetComponent<MinimumSlider>().value).ToString();
			MaximumIndicator.text = Math.Round(transform.GetChild(1).GetComponent<MaximumSlider>().value).ToString();
		}
	}
	public class MinimumSlider : Slider { }
	public class MaximumSlider : Slider { }
}

public class NativePicker
{
	/// <summary>The time the user picks next; null when the user cancels.</summary>
	public static DateTime? ChosenTime;
	public static NativePicker Instance { get; } = new NativePicker();

	public static DateTime DateTimeForTime(int hour, int minute, int second)
	{
		DateTime now = DateTime.Now;
		return new DateTime(now.Year, now.Month, now.Day, hour, minute, second, DateTimeKind.Local).ToUniversalTime();
	}

	/// <summary>The picker's answer (seconds since 1970, UTC) as a local time.</summary>
	public static DateTime ConvertToDateTime(long val) { return DateTimeOffset.FromUnixTimeSeconds(val).LocalDateTime; }

	public void ShowTimePicker(Rect screenRect, DateTime time, Action<long> onTimeSelected, Action onCancel)
	{
		if (ChosenTime.HasValue) onTimeSelected(new DateTimeOffset(ChosenTime.Value).ToUnixTimeSeconds());
		else onCancel?.Invoke();
	}
}

public class TestMap : MonoBehaviour
{
	public Texture LocationTexture;
}

namespace UnitySlippyMap.Input
{
	public static class MapInput
	{
		/// <summary>Where the user last placed the pin.</summary>
		public static double lastlat, lastlon;
	}
}

/// <summary>Paged scroll view; a page asked for is shown at once.</summary>
public class ScrollSnapRect : MonoBehaviour
{
	public int _currentPage;
	public void SetPage(int aPageIndex) { _currentPage = aPageIndex; }
	public void LerpToPage(int aPageIndex) { _currentPage = aPageIndex; }
}

/// <summary>Unity IAP's demo script, kept on the main object; nothing of it is used.</summary>
public class IAPDemo : MonoBehaviour { }

namespace SimpleJSON
{
	/// <summary>Placeholder: only a using names this namespace.</summary>
	public class JSONNode { }
}

namespace UnityEngine.UI.Extensions.Scripts.ScrollSnaps
{
	/// <summary>Placeholder: only a using names this namespace.</summary>
	internal class Placeholder { }
}
