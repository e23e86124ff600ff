using System;

namespace Telvotia.App.Services;

/// <summary>
/// A rectangle in device-independent px (WPF property units at 100%).
/// </summary>
public readonly record struct DipRect(double Left, double Top, double Width, double Height)
{
	public double Right => Left + Width;

	public double Bottom => Top + Height;
}

/// <summary>A window rectangle plus whether it should open maximized on its monitor.</summary>
public readonly record struct WindowFitResult(
	double Left, double Top, double Width, double Height,
	double MinWidth, double MinHeight, bool StartMaximized);

/// <summary>
/// Sizes the main window to the monitor it opens on. Pure on primitives so it is testable;
/// the caller reads the real work area and any saved position, and this re-fits them
/// defensively rather than trusting them.
/// </summary>
public static class WindowFit
{
	/// <summary>Desired size at 100% scale.</summary>
	public const double DefaultWidth = 1280;

	public const double DefaultHeight = 820;

	/// <summary>Compact minimum size.</summary>
	public const double MinimumWidth = 1024;

	public const double MinimumHeight = 640;

	/// <param name="workArea">The monitor's usable area in the window's DIPs.</param>
	/// <param name="savedLeft">
	/// Saved left edge. Ignored unless both saved edges are present and finite.
	/// </param>
	public static WindowFitResult Fit(
		DipRect workArea,
		double desiredWidth = DefaultWidth,
		double desiredHeight = DefaultHeight,
		double minWidth = MinimumWidth,
		double minHeight = MinimumHeight,
		double? savedLeft = null,
		double? savedTop = null)
	{
		// floor: a fractional work area must not let the window stick out by a pixel.
		var areaWidth = Math.Max(1, Math.Floor(workArea.Width));
		// Max(1, …) keeps a zero or negative work area from producing a zero-sized window or
		// inverted clamp bounds.
		var areaHeight = Math.Max(1, Math.Floor(workArea.Height));

		// A work area smaller than the compact minimum opens maximized, and the minimums
		// shrink to what the monitor can hold.
		bool belowCompact = areaWidth < minWidth || areaHeight < minHeight;
		// Lowering the minimum to the area size keeps Clamp's minimum at or below its maximum;
		// otherwise Math.Clamp throws on a small monitor.
		var effectiveMinWidth = Math.Min(minWidth, areaWidth);
		var effectiveMinHeight = Math.Min(minHeight, areaHeight);

		// undersized or malformed requests fall back to defaults; oversize ones fit.
		var width = Math.Clamp(
			Math.Floor(Usable(desiredWidth, DefaultWidth)),
			effectiveMinWidth,
			areaWidth);
		var height = Math.Clamp(
			Math.Floor(Usable(desiredHeight, DefaultHeight)),
			effectiveMinHeight,
			areaHeight);

		// For example, a 1920×1040 work area at (0,0) with no saved edges gives a 1280×820 window
		// at left 320, top 110.
		double left, top;
		if (savedLeft is { } restoreLeft
			&& savedTop is { } restoreTop
			&& double.IsFinite(restoreLeft)
			&& double.IsFinite(restoreTop))
		{
			// Put the saved position back onto the monitor so the whole window fits.
			left = Math.Clamp(restoreLeft, workArea.Left, workArea.Left + areaWidth - width);
			top = Math.Clamp(restoreTop, workArea.Top, workArea.Top + areaHeight - height);
		}
		else
		{
			// fresh install (or nothing usable) centres on the monitor.
			left = workArea.Left + Math.Floor((areaWidth - width) / 2);
			top = workArea.Top + Math.Floor((areaHeight - height) / 2);
		}

		return new WindowFitResult(left, top, width, height, effectiveMinWidth, effectiveMinHeight, belowCompact);
	}

	/// <summary>
	/// NaN, infinity, zero and negative values all use the fallback; the result is then still
	/// clamped to the work area.
	/// </summary>
	private static double Usable(double value, double fallback)
		=> double.IsFinite(value) && value > 0 ? value : fallback;
}
