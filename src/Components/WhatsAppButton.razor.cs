using Telvotia.App.Localization;
using Telvotia.App.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telvotia.App.Components;

/// <summary>
/// Кнопка чата в WhatsApp для тех, кому удобнее мессенджер, чем письмо.
/// </summary>
public class WhatsAppButton : ComponentBase
{
    /// <summary>
    /// Текст обращения, с которым откроется чат.
    /// </summary>
    [Parameter]
    public string? Message { get; set; }

    /// <summary>
    /// Button caption; when null, the localized WhatsApp text is used.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Класс кнопки.
    /// </summary>
    [Parameter]
    public string CssClass { get; set; } = "btn btn-secondary btn-sm";

    /// <summary>
    /// Text is injected, so it is set before the first render, even though the property is declared
    /// below this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
        builder.AddContent(4, Label ?? Text.T("support.whatsapp"));
        builder.CloseElement();
    }

    /// <summary>Чат открывается во внешнем браузере, а не в WebView.</summary>
    private void Open() => AppInfo.TryOpenExternal(AppInfo.WhatsAppHref(Message));

    [Inject]
    private AppText Text { get; set; } = null!;
}
