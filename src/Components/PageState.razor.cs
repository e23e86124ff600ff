using Telvotia.App.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telvotia.App.Components;

/// <summary>
/// Общий блок состояния страницы: загрузка, сбой с кнопкой повтора, контент.
///
/// Пока идёт загрузка - блок ожидания, при сбое - блок сбоя, иначе контент как есть.
/// Сбой показывается блоком с кнопкой повтора, а не красным баннером над пустой
/// страницей - иначе результат выглядел бы пустым, без пояснения причины.
/// </summary>
public class PageState : ComponentBase
{
    /// <summary>Грузится - показать блок ожидания, контент не рисуется.</summary>
    [Parameter]
    public bool Loading { get; set; }

    /// <summary>Подпись под спиннером; пусто - общее "Загрузка...".</summary>
    [Parameter]
    public string? LoadingText { get; set; }

    /// <summary>Текст сбоя; пусто - сбоя нет.</summary>
    [Parameter]
    public string? Error { get; set; }

    /// <summary>Заголовок блока сбоя; пусто - общий.</summary>
    [Parameter]
    public string? ErrorTitle { get; set; }

    /// <summary>Действие повторной загрузки; пустое - кнопки "Повторить" не будет.</summary>
    [Parameter]
    public EventCallback OnRetry { get; set; }

    /// <summary>Куда ведёт кнопка "Назад"; пусто - кнопки не будет.</summary>
    [Parameter]
    public string? BackHref { get; set; }

    /// <summary>
    /// Label for the back button; when null, the shared "Back" text is used.
    /// </summary>
    [Parameter]
    public string? BackLabel { get; set; }

    /// <summary>
    /// Content shown only when neither loading nor failing.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private AppText Text { get; set; } = null!;

    /// <summary>
    /// Order matters: loading wins over an error, so a retry that is running hides the old error
    /// until it finishes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Loading)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "panel page-state");
            // Loading uses a polite status region, so screen readers announce it without
            // interrupting; the error block uses an alert instead.
            builder.AddAttribute(2, "role", "status");
            builder.AddAttribute(3, "aria-live", "polite");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "state-box");
            builder.AddMarkupContent(6, "<div class=\"spinner\" aria-hidden=\"true\"></div>\n      ");
            builder.OpenElement(7, "p");
            // Only null falls back to the shared text; an empty string renders an empty caption.
            builder.AddContent(8, LoadingText ?? Text.T("common.loading"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // A whitespace-only error counts as no error, so the content renders.
        if (!string.IsNullOrWhiteSpace(Error))
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "panel page-state error-panel");
            builder.AddAttribute(11, "role", "alert");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "state-box");
            builder.AddMarkupContent(14, "<div class=\"state-icon warning\" aria-hidden=\"true\">!</div>\n      ");
            builder.OpenElement(15, "h2");
            builder.AddContent(16, ErrorTitle ?? Text.T("error.pageTitle"));
            builder.CloseElement();
            builder.OpenElement(17, "p");
            builder.AddContent(18, Error);
            builder.CloseElement();
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "page-state-actions");
            // HasDelegate is false when no handler was bound, so a page without reload logic gets
            // no dead button.
            if (OnRetry.HasDelegate)
            {
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "class", "btn btn-primary");
                builder.AddAttribute(23, "type", "button");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetry));
                builder.AddContent(25, Text.T("error.retry"));
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(BackHref))
            {
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "class", "btn btn-secondary");
                builder.AddAttribute(28, "type", "button");
                // The back button goes through NavigationManager instead of a plain link, so it
                // stays inside the app's routing.
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
                builder.AddContent(30, BackLabel ?? Text.T("common.back"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.AddContent(31, ChildContent);
    }

    /// <summary>
    /// BackHref was checked for whitespace before this button was rendered, so it is non-null here.
    /// </summary>
    private void GoBack() => Nav.NavigateTo(BackHref!);
}
