/*
 * Renders a contact page where the user can either send a subject and message through the API
 * client or open a mailto link to a support address. OnInitialized prefills both fields from the
 * query string, cut to the same limits the inputs enforce. The inputs write back into the fields
 * on change, and SendAsync validates them, calls the API and sets _notice, which the StatusBanner
 * displays. While SendAsync runs, _busy disables the inputs and buttons. A non-blank support
 * address in the response replaces the default, and MailtoHref and OpenMailto use whatever address
 * is current.
 */
using Telvotia.App.Components;
using Telvotia.App.Localization;
using Telvotia.App.Layout;
using Telvotia.App.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace Telvotia.App.Pages;

[Layout(typeof(AppShellLayout))]
[Route("/contact")]
public class Contact : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AppText Text { get; set; } = default!;
    [Inject] private TelvotiaApiClient Api { get; set; } = default!;

    private string _subject = "";
    private string _message = "";
    /// <summary>
    /// Shown by StatusBanner. SendAsync clears or sets it, and OpenMailto sets it when the mail
    /// client cannot be launched.
    /// </summary>
    private Notice? _notice;
    /// <summary>
    /// True only while an API call is in flight. It blocks re-entry into SendAsync and disables
    /// every input and button except the email link.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Replaced after a send whenever the API result carries a non-blank SupportEmail.
    /// </summary>
    private string _supportEmail = "support@helpdesk.example";

    /// <summary>
    /// Both values are escaped so spaces, '&amp;' and '?' in user text cannot break the query. For
    /// example, the subject "Hi &amp; bye" becomes "Hi%20%26%20bye". The value is recomputed on
    /// each read, so it always reflects the current field values.
    /// </summary>
    private string MailtoHref =>
        $"mailto:{_supportEmail}?subject={Uri.EscapeDataString(_subject)}&body={Uri.EscapeDataString(_message)}";

    /// <summary>
    /// Sequence numbers are literal constants that increase in source order, and Blazor's diffing
    /// matches elements by them. Keep them unique and ordered when adding markup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "contact-page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "page-head");
        builder.OpenElement(4, "div");
        builder.OpenElement(5, "h1");
        builder.AddContent(6, Text.T("contact.title"));
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n      ");
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "page-sub");
        builder.AddContent(10, Text.T("contact.intro"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n\n  ");

        builder.OpenComponent<StatusBanner>(12);
        builder.AddComponentParameter(13, "Notice", _notice);
        builder.CloseComponent();
        builder.AddMarkupContent(14, "\n\n  ");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "settings-layout contact-layout");

        builder.OpenElement(17, "form");
        builder.AddAttribute(18, "class", "panel settings-panel");
        builder.AddAttribute(19, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, SendAsync));
        // Stops the browser's native form submission, so only SendAsync handles the submit.
        builder.AddEventPreventDefaultAttribute(20, "onsubmit", true);

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "settings-panel-body");
        builder.OpenElement(23, "h2");
        builder.AddContent(24, Text.T("contact.formTitle"));
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n        ");
        builder.OpenElement(26, "p");
        builder.AddAttribute(27, "class", "small settings-note settings-note-lead");
        builder.AddContent(28, Text.T("contact.formHint"));
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n        ");

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "field");
        builder.OpenElement(32, "label");
        builder.AddAttribute(33, "for", "contact-subject");
        builder.AddContent(34, Text.T("contact.subject"));
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n          ");
        builder.OpenElement(36, "input");
        builder.AddAttribute(37, "id", "contact-subject");
        builder.AddAttribute(38, "type", "text");
        // Keeps the input length in line with the 120-character cut applied to the query value in
        // OnInitialized.
        builder.AddAttribute(39, "maxlength", "120");
        builder.AddAttribute(40, "disabled", _busy);
        builder.AddAttribute(41, "value", BindConverter.FormatValue(_subject));
        // The binder assigns _subject when the input raises its change event, not on every
        // keystroke.
        builder.AddAttribute(42, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => _subject = value), _subject));
        // Tells the renderer that the preceding onchange binder updates "value", so re-renders do
        // not overwrite what the user typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(43, "\n        ");

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "field");
        builder.OpenElement(46, "label");
        builder.AddAttribute(47, "for", "contact-message");
        builder.AddContent(48, Text.T("contact.message"));
        builder.CloseElement();
        builder.AddMarkupContent(49, "\n          ");
        builder.OpenElement(50, "textarea");
        builder.AddAttribute(51, "id", "contact-message");
        builder.AddAttribute(52, "rows", "8");
        // Matches the 4000-character cut applied to the query value in OnInitialized.
        builder.AddAttribute(53, "maxlength", "4000");
        builder.AddAttribute(54, "disabled", _busy);
        builder.AddAttribute(55, "value", BindConverter.FormatValue(_message));
        builder.AddAttribute(56, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => _message = value), _message));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(57, "\n      ");

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "footer-actions settings-panel-actions");
        builder.OpenElement(60, "button");
        builder.AddAttribute(61, "class", "btn btn-primary");
        builder.AddAttribute(62, "type", "submit");
        builder.AddAttribute(63, "disabled", _busy);
        builder.AddContent(64, Text.T("contact.send"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(65, "\n\n    ");

        builder.OpenElement(66, "section");
        builder.AddAttribute(67, "class", "panel settings-panel");
        builder.AddAttribute(68, "aria-labelledby", "contact-email-title");
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "settings-panel-body");
        builder.OpenElement(71, "h2");
        builder.AddAttribute(72, "id", "contact-email-title");
        builder.AddContent(73, Text.T("contact.emailTitle"));
        builder.CloseElement();
        builder.AddMarkupContent(74, "\n        ");
        builder.OpenElement(75, "p");
        builder.AddAttribute(76, "class", "small settings-note settings-note-lead");
        builder.AddContent(77, Text.T("contact.emailHint"));
        builder.CloseElement();
        builder.AddMarkupContent(78, "\n        ");
        builder.OpenElement(79, "p");
        builder.AddAttribute(80, "class", "contact-email-display");
        builder.OpenElement(81, "a");
        // The href shows the mailto target. Because the default click is prevented, opening it
        // always goes through OpenMailto.
        builder.AddAttribute(82, "href", MailtoHref);
        builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMailto));
        builder.AddEventPreventDefaultAttribute(84, "onclick", true);
        builder.AddContent(85, _supportEmail);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(86, "\n        ");
        builder.OpenElement(87, "button");
        builder.AddAttribute(88, "class", "btn btn-secondary");
        builder.AddAttribute(89, "type", "button");
        builder.AddAttribute(90, "disabled", _busy);
        builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMailto));
        builder.AddContent(92, Text.T("contact.openMail"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The query of the current absolute URI is parsed once, when the component initializes.
        var q = AppQuery.Parse(Nav.ToAbsoluteUri(Nav.Uri).Query);
        if (AppQuery.TryGet(q, "subject", out var s))
        {
            // Longer values keep their first 120 characters, so a 150-character subject loses its
            // last 30.
            _subject = s.Length <= 120 ? s : s[..120];
        }

        if (AppQuery.TryGet(q, "message", out var m))
        {
            _message = m.Length <= 4000 ? m : m[..4000];
        }
    }

    private async Task SendAsync()
    {
        // Ignores a second submit that arrives while a send is still pending.
        if (_busy)
        {
            return;
        }

        // Clears the previous outcome so a stale success or error does not linger beside a new
        // validation result.
        _notice = null;
        if (string.IsNullOrWhiteSpace(_subject))
        {
            _notice = Notice.Error(Text.T("contact.subjectRequired"));
            return;
        }

        if (string.IsNullOrWhiteSpace(_message))
        {
            _notice = Notice.Error(Text.T("contact.messageRequired"));
            return;
        }

        // Set before the await so the render that happens during the call disables the controls.
        _busy = true;
        try
        {
            // The values were checked with IsNullOrWhiteSpace above, so the trimmed values sent
            // here are never empty.
            var result = await Api.SendContactAsync(_subject.Trim(), _message.Trim());
            // A blank or missing address in the result keeps the previous one.
            if (!string.IsNullOrWhiteSpace(result.SupportEmail))
            {
                _supportEmail = result.SupportEmail;
            }

            if (result.Ok)
            {
                _notice = Notice.Success(Text.T("contact.sent"));
                // Fields are cleared only on success, so after a failure the user's text stays for
                // a retry.
                _subject = "";
                _message = "";
            }
            else
            {
                // Passes the API's error code and detail along with "contact.sendFailed" as the
                // fallback key.
                _notice = Notice.Error(
                    Text.ApiErrorOrKey(result.ErrorCode, result.ErrorDetail, "contact.sendFailed"));
            }
        }
        catch (TelvotiaNetworkException)
        {
            // Network failures show the network message followed by the generic send-failed text.
            _notice = Notice.Error(Text.T("error.network") + " " + Text.T("contact.sendFailed"));
        }
        catch (Exception ex)
        {
            // Any other exception is logged under the "contact" tag before the generic failure
            // notice is shown.
            AppLog.Write(ex, "contact");
            _notice = Notice.Error(Text.T("contact.sendFailed"));
        }
        finally
        {
            // Runs on every exit from the try, including exceptions, so the controls are
            // re-enabled.
            _busy = false;
        }
    }

    private void OpenMailto()
    {
        try
        {
            // UseShellExecute = true lets the operating system hand the mailto URI to the
            // registered mail handler. Without it, Process.Start would try to run the URI as an
            // executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = MailtoHref,
                UseShellExecute = true
            });
        }
        catch
        {
            // Any launch failure is reported through the banner. The exception itself is neither
            // logged nor rethrown.
            _notice = Notice.Error(Text.T("contact.mailtoFailed"));
        }
    }
}
