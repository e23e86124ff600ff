/*
 * Renders a help line followed by a button labeled with the support address. Clicking the button
 * starts a mailto URI carrying Subject through the system shell, so the mail client opens outside
 * the WebView. Because it is a button and not a link, there is no href for the WebView to follow
 * and nothing to prevent.
 */
using Telvotia.App.Localization;
using Telvotia.App.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telvotia.App.Components;

/// <summary>
/// "Не получается? Напишите в поддержку" - кнопкой, открывающей письмо с темой обращения.
/// </summary>
public class SupportLink : ComponentBase
{
    /// <summary>Тема письма.</summary>
    [Parameter]
    public string? Subject { get; set; }

    [Inject]
    private AppText Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "small support-line");
        builder.AddContent(2, Text.T("auth.needHelp"));
        builder.AddMarkupContent(3, " ");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "linkish");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
        builder.AddContent(8, "support@vendor.example");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// mailto-ссылка для WebView не сработает (см. <see cref="ExternalLinkGuard"/>), поэтому
    /// письмо открывается сразу в почтовой программе.
    /// </summary>
    private void Open()
    {
        try
        {
            // UseShellExecute lets the system pick the mail handler registered for the URI instead
            // of running it as a file.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = SupportRequest.MailtoHref(Subject),
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            // Failures, such as no registered mailto handler, go only to debug output and leave
            // the click without visible effect.
            System.Diagnostics.Debug.WriteLine($"mail: {ex.Message}");
        }
    }
}
