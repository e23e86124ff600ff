using Telvotia.App.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telvotia.App.Components;

/// <summary>
/// Результат операции одной строкой со знаком: успех, сведение, ошибка.
/// Итог виден рядом с тем действием, по которому пришёл.
/// </summary>
public class StatusBanner : ComponentBase
{
    /// <summary>Пустое <see cref="Notice"/> значит ничего не показывать.</summary>
    [Parameter]
    public Notice? Notice { get; set; }

    /// <summary>
    /// Сверху можно положить действие рядом с сообщением (повторить загрузку, обновить список).
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var notice = Notice;
        // A notice with blank text renders nothing at all, not even an empty container.
        if (notice is null || string.IsNullOrWhiteSpace(notice.Text))
        {
            return;
        }

        builder.OpenElement(0, "div");
        // When there is no child content, the interpolation leaves a trailing space in the class
        // string; that is harmless.
        builder.AddAttribute(1, "class", $"banner {ToneClass(notice.Tone)} {(ChildContent is null ? null : "banner-row")}");
        // Errors use role alert so they are announced at once; success and info use polite status.
        builder.AddAttribute(2, "role", notice.Tone == NoticeTone.Error ? "alert" : "status");
        builder.OpenElement(3, "span");
        builder.AddContent(4, notice.Text);
        builder.CloseElement();
        builder.AddMarkupContent(5, " ");
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// Any tone without its own case, Info included, falls back to the info style.
    /// </summary>
    private static string ToneClass(NoticeTone tone) => tone switch
    {
        NoticeTone.Success => "banner-ok",
        NoticeTone.Error => "banner-err",
        _ => "banner-info",
    };
}
