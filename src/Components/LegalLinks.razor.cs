/*
 * Renders one paragraph of links to the privacy policy, the terms and support mail, plus, when
 * ShowAbout is set, an about caption, the version and a website link. Each link keeps its href,
 * but the default click action is prevented, so the WebView never follows it. Instead the handler
 * passes the URL to AppInfo.TryOpenExternal, or for support starts the mailto URI through the
 * system shell. ShowAbout controls both the leading about block and the trailing website link.
 */
using Telvotia.App.Localization;
using Telvotia.App.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telvotia.App.Components;

/// <summary>
/// Ссылки на правовые документы в обычном браузере. WebView их не открывает
/// (см. <see cref="ExternalLinkGuard"/>) - иначе страница грузила бы сторонний сайт в своём окне
/// и пользователь оставался бы в приложении без кнопок навигации.
/// </summary>
public class LegalLinks : ComponentBase
{
    /// <summary>Показать подпись "О программе", версию программы и ссылку на сайт.</summary>
    [Parameter]
    public bool ShowAbout { get; set; }

    /// <summary>Тема письма в поддержку.</summary>
    [Parameter]
    public string? Subject { get; set; }

    [Inject] private AppText Text { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are tied to source position, not to rendered output, so Blazor's diff can
    /// match frames across renders. The ShowAbout blocks keep their numbers whether or not they are
    /// emitted, and any added frame needs its own unique number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "small legal-links");

        if (ShowAbout)
        {
            builder.OpenElement(2, "span");
            builder.AddContent(3, Text.T("settings.aboutApp"));
            builder.CloseElement();
            builder.AddMarkupContent(4, " <span aria-hidden=\"true\">·</span> ");
            builder.OpenElement(5, "span");
            // The localized version text is a format string whose {0} receives AppInfo.Version. A
            // translation using {1} or higher would make string.Format throw.
            builder.AddContent(6, string.Format(Text.T("settings.version"), AppInfo.Version));
            builder.CloseElement();
            builder.AddMarkupContent(7, " <span aria-hidden=\"true\">·</span>");
        }

        builder.OpenElement(8, "a");
        builder.AddAttribute(9, "href", "https://vendor.example/privacy");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open("https://vendor.example/privacy")));
        // This stops the WebView's own navigation, so only the external-open handler reacts to the
        // click.
        builder.AddEventPreventDefaultAttribute(11, "onclick", true);
        builder.AddContent(12, Text.T("legal.privacy"));
        builder.CloseElement();

        builder.AddMarkupContent(13, " <span aria-hidden=\"true\">·</span> ");

        builder.OpenElement(14, "a");
        builder.AddAttribute(15, "href", "https://vendor.example/terms");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open("https://vendor.example/terms")));
        builder.AddEventPreventDefaultAttribute(17, "onclick", true);
        builder.AddContent(18, Text.T("legal.terms"));
        builder.CloseElement();

        builder.AddMarkupContent(19, " <span aria-hidden=\"true\">·</span> ");

        builder.OpenElement(20, "a");
        // MailtoHref(Subject) is rebuilt on every render and again in OpenSupport, so the href and
        // the opened mail carry the same subject.
        builder.AddAttribute(21, "href", SupportRequest.MailtoHref(Subject));
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSupport));
        builder.AddEventPreventDefaultAttribute(23, "onclick", true);
        builder.AddContent(24, "support@vendor.example");
        builder.CloseElement();

        if (ShowAbout)
        {
            builder.AddMarkupContent(25, "<span aria-hidden=\"true\">·</span> ");
            builder.OpenElement(26, "a");
            builder.AddAttribute(27, "href", "https://vendor.example");
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open("https://vendor.example")));
            builder.AddEventPreventDefaultAttribute(29, "onclick", true);
            builder.AddContent(30, Text.T("legal.website"));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private static void Open(string url) => AppInfo.TryOpenExternal(url);

    /// <summary>
    /// mailto-ссылка для WebView не сработает (см. <see cref="ExternalLinkGuard"/>), поэтому
    /// письмо открывается сразу в почтовой программе.
    /// </summary>
    private void OpenSupport()
    {
        try
        {
            // UseShellExecute hands the mailto URI to whatever program the system has registered
            // for it. Without it, Process.Start would treat the URI as a file to execute.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = SupportRequest.MailtoHref(Subject),
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            // A missing mail handler or any other start failure is only written to debug output,
            // and the click does nothing visible.
            System.Diagnostics.Debug.WriteLine($"mail: {ex.Message}");
        }
    }
}
