/*
 * Turns message keys and backend codes into the English text the app shows. Every lookup goes
 * through T, which passes the key to one switch over fixed strings and returns the key itself when
 * no entry matches. The helper methods below that switch pick a key from a number, a status or a
 * server outcome. Where a template has placeholders, they fill it with string.Format. Error text
 * flows through MapError: ApiError, ApiErrorOrKey, DtcError and the validation path of
 * RegisterFailure all try known codes first and differ only in what they fall back to. The class
 * holds no fields, so its methods need no call order and give the same result for the same input.
 */
using System.Globalization;
using System.Linq;

namespace Telvotia.App.Localization;

/// <summary>
/// Customer-facing English. No language switcher.
/// </summary>
public sealed class AppText
{
	/// <summary>
	/// Single public lookup for every string; it adds nothing to English, so a key missing from the
	/// table comes back unchanged. For example T("jobs.titel") returns "jobs.titel", which shows a
	/// mistyped key on screen instead of throwing. Templates are returned with their {0}/{1}
	/// placeholders still in place; callers such as FreeScansLeft and CreditCount fill them.
	/// </summary>
	public string T(string key) => English(key);

	/// <summary>
	/// Compares the whole key by exact, case-sensitive string equality, so "Auth.email" does not
	/// match "auth.email". Entries containing {0} or {1} are composite format templates, and their
	/// indexes must stay in step with the arguments their callers pass. "jobs.welcomeCredits" uses
	/// {0} twice, so one argument fills both places. Many keys share identical text, and changing
	/// one entry leaves the others as they are. hex.openFilter and hex.exportFilter are file-dialog
	/// filter strings of alternating label and pattern parts split by '|', so each new filter needs
	/// both parts. The last arm returns the key.
	/// </summary>
	private static string English(string key) =>
		key switch
		{
			// Auth
			"auth.signInTitle" => "Sign in to your Workspace",
			"auth.email" => "Email",
			"auth.password" => "Password",
			"auth.signIn" => "Sign In",
			"auth.forgot" => "Forgot password?",
			"auth.rememberMe" => "Remember me",
			"auth.noWorkspace" => "No Workspace yet?",
			"auth.createWorkspace" => "Create Workspace",
			"auth.businessName" => "Garage or business name",
			"auth.businessNameHint" => "Used as your Workspace name. You can change it later in Settings.",
			"auth.passwordHint" => "At least 8 characters",
			"auth.businessNameRequired" => "Enter your garage or business name.",
			"auth.emailInvalid" => "Enter a valid email address.",
			"auth.passwordTooShort" => "Password must be at least 8 characters.",
			"auth.emailTaken" => "An account with this email already exists.",
			"auth.signInInstead" => "Sign in with this email",
			"auth.rateLimited" => "Too many attempts. Wait a minute and try again.",
			"auth.registerFailed" => "Could not create your Workspace. Try again.",
			"auth.registerInvalid" => "Check your details and try again.",
			"auth.registerTitle" => "Create your Workspace — 5 free Credits after email verification",
			"auth.haveAccount" => "Already have a Workspace?",
			"auth.platformNotAllowed" => "This account can't sign in to the app. Use telvotia.com.",
			"auth.failed" => "Sign in failed. Check email and password.",
			"auth.serviceUnavailable" => "TELVOTIA is temporarily unavailable. Try again in a minute.",
			"auth.workspaceSuspended" => "This Workspace is suspended. Contact support.",
			"auth.accountDisabled" => "This account is disabled. Contact support@telvotia.com.",
			"auth.sessionExpired" => "Your session expired. Sign in again.",
			"auth.verifyModalTitle" => "Verify your email",
			"auth.verifyModalBody" => "This account is not verified yet. Open the link in your email — your 5 free Credits are added as soon as you verify.",
			"auth.verifiedReturn" => "Email verified. Sign in with your password.",
			"auth.resetReturn" => "Password updated. Sign in with your new password.",
			"auth.checkEmailTitle" => "Check your email",
			"auth.sentTo" => "We sent a link to {0}. Check spam / promotions.",
			"auth.sendFailedOnRegister" => "Your Workspace was created, but the verification email could not be sent. Use Resend below.",
			"auth.freeCreditsAfterVerify" => "Your 5 free Credits are added as soon as you verify.",
			"auth.waitingForVerify" => "Waiting for verification… You can open the link on any device, including your phone — this screen continues automatically.",
			"auth.verifiedSigningIn" => "Email verified. Signing you in…",
			"auth.resendVerify" => "Resend verification email",
			"auth.resendIn" => "Resend in {0} s",
			"auth.resendOk" => "A new verification email is on its way. Check spam / promotions too.",
			"auth.resendFailed" => "Could not resend verification email.",
			"auth.needHelp" => "Need help?",

			// Errors / fatal page
			"error.network" => "Cannot reach TELVOTIA. Check your internet connection and try again.",
			"error.pageTitle" => "Something went wrong",
			"error.unexpectedTitle" => "TELVOTIA",
			"error.unexpectedBody" => "Something went wrong. Try again — if it keeps happening, email support@telvotia.com.",
			"error.logSaved" => "Details were saved to {0}.",
			"error.retry" => "Try again",
			"common.loading" => "Loading…",
			"common.back" => "Back",
			"common.cancel" => "Cancel",
			"common.credit" => "Credit",
			"common.credits" => "Credits",
			"common.creditCountOne" => "{0} Credit",
			"common.creditCount" => "{0} Credits",
			"legal.privacy" => "Privacy",
			"legal.privacyPolicy" => "Privacy Policy",
			"legal.terms" => "Terms",
			"legal.website" => "telvotia.com",
			"legal.agree" => "By creating a Workspace you agree to the {0} and {1}.",
			"error.notFoundTitle" => "Page not found",
			"error.notFoundBody" => "This screen does not exist in TELVOTIA.",
			"error.backToJobs" => "Back to Solution Jobs",
			"error.accountLoadFailed" => "Could not load your account details.",

			// Jobs
			"jobs.title" => "Solution Jobs",
			"jobs.new" => "New Solution Job",
			"jobs.emptyFirst" => "Start your first Solution Job — scan is free",
			"jobs.emptyHint" => "Upload a File, see which Solutions apply, then download the result. Credits are used only when you process.",
			"jobs.welcomeTitle" => "Welcome to TELVOTIA",
			"jobs.welcomeCredits" => "You have {0} Credits ready: enough for {0} processed Files.",
			"jobs.welcomeStep1" => "Upload the original File (.bin, .hex or .ori).",
			"jobs.welcomeStep2" => "The scan is free: you see the Brand, ECU and the Solutions that apply.",
			"jobs.welcomeStep3" => "Select every Solution the job needs and process: 1 Credit per File.",
			"jobs.continue" => "Continue",
			"jobs.pricedWaiting" => "Scanned Files waiting: {0}. Open one, select the Solutions and process it: 1 Credit per File, every Solution included.",
			"jobs.pricedWaitingCredits" => "You have {0} Credits.",
			"job.creditNote" => "You have {0} Credits. This File uses 1.",
			"jobs.emptyPeriod" => "No Solution Jobs in this period",
			"jobs.showAll" => "Show all",
			"jobs.clearFilters" => "Clear filters",
			"jobs.last365" => "Last 12 months",
			"jobs.loadFailed" => "Could not load Solution Jobs.",
			"jobs.discard" => "Discard",
			"jobs.discardConfirmTitle" => "Discard this Solution Job?",
			"jobs.discardConfirmBody" => "The scan result is removed. No Credits are used.",
			"jobs.discardKeep" => "Keep",
			"jobs.colActions" => "Actions",
			"jobs.colWhen" => "When",
			"jobs.colStatus" => "Status",
			"jobs.colPlate" => "Plate",
			"jobs.filterSearch" => "Search plate, VIN, Brand, ECU",
			"jobs.filterStatus" => "Status",
			"jobs.filterAll" => "All statuses",
			"jobs.filterApply" => "Search",
			"jobs.filterPeriod" => "Period",
			"jobs.last7" => "Last 7 days",
			"jobs.last14" => "Last 14 days",
			"jobs.last30" => "Last 30 days",
			"jobs.noMatches" => "No Solution Jobs match your filters.",
			"nav.jobs" => "Solution Jobs",
			"nav.newJob" => "New Solution Job",
			"nav.hexEditor" => "Hex Editor",
			"nav.credits" => "Credits",
			"nav.contact" => "Contact",
			"nav.settings" => "Settings",

			// New Solution Job
			"newJob.title" => "New Solution Job",
			"newJob.stepCatalog" => "Catalog",
			"newJob.stepUpload" => "Upload File",
			"newJob.stepScan" => "Scan Results",
			"newJob.stepConfirm" => "Confirm",
			"newJob.selectCatalog" => "Select from Catalog",
			"newJob.brand" => "Brand",
			"newJob.ecu" => "ECU",
			"newJob.solutions" => "Solutions",
			"newJob.noMatches" => "No matches",
			"newJob.uploadTitle" => "Upload original File",
			"newJob.uploadDetectHint" => "Upload your dump. TELVOTIA detects Brand and ECU, then shows Solutions that apply to this File.",
			"newJob.uploadAfterCatalog" => "Upload the original dump for the selected ECU.",
			"newJob.dropTitle" => "Drop File here",
			"newJob.dropHint" => "or click to browse · .bin, .hex, .ori · up to {0} MB",
			"newJob.browseFile" => "Browse File",
			"newJob.clearFile" => "Remove",
			"newJob.fileReady" => "Ready to upload",
			"newJob.startScan" => "Upload & scan",
			"newJob.scanningTitle" => "Scanning File",
			"newJob.scanningHint" => "Checking which Solutions apply. This does not use Credits.",
			"newJob.scanResults" => "Available Solutions",
			"newJob.confirmSolutionsHint" => "Select the Solutions you want to apply. Nothing is selected by default.",
			"newJob.scanReady" => "Scan complete. Select Solutions, then process.",
			"newJob.noConfirmedSolutions" => "No applicable Solutions were found for this File.",
			"newJob.uploadingHint" => "Uploading File and starting scan…",
			"newJob.processingTitle" => "Processing File",
			"newJob.processingHint" => "Building your result File. This uses 1 Credit when complete.",
			"newJob.scanTimeout" => "The scan is taking longer than expected. It continues on the Solution Job page.",
			"newJob.stillChecking" => "Connection problem — still checking the scan. Your File is uploaded.",
			"newJob.uploadUnconfirmed" => "The upload did not finish, and TELVOTIA could not check whether the File arrived. Open Solution Jobs before you upload it again.",
			"newJob.openJobs" => "Open Solution Jobs",
			"newJob.jobGone" => "This Solution Job is no longer available. Upload the File again to start over.",
			"newJob.checkingUpload" => "Connection lost — checking whether your File arrived…",
			"newJob.createFailed" => "Could not create Solution Job.",
			"newJob.processFailed" => "Could not start processing.",
			"newJob.failed" => "Solution Job failed.",
			"newJob.insufficientFiles" => "Not enough Credits. Buy a pack first.",
			"newJob.buyFiles" => "Buy Credits",
			"newJob.buyToProcess" => "Buy Credits to process",
			"newJob.savedForLater" => "This Solution Job is saved. After you buy Credits, open it from Solution Jobs to process.",
			"newJob.freeScanBanner" => "Scan is free — check your File before you buy Credits.",
			"newJob.freeScansLeft" => "{0} free scans left today.",
			"newJob.freeScanOneLeft" => "1 free scan left today.",
			"newJob.freeScansNone" => "You have used today's free scans. Buy Credits to keep scanning, or try again tomorrow.",
			"newJob.contactAboutFile" => "Contact us about this File",
			"newJob.fileTooLarge" => "File exceeds the {0} MB limit.",
			"newJob.fileEmpty" => "File is empty.",
			"newJob.fileUnreadable" => "Could not read this File. Use Browse File instead.",
			"newJob.hashMismatch" => "The result File failed its SHA-256 check, so it was not delivered. No Credit was used.",
			"newJob.noModification" => "No Solution could be applied to this File.",
			"newJob.retry" => "Try again",
			"newJob.serviceUnavailable" => "Service is temporarily unavailable. Try again shortly.",
			"newJob.unsupportedFile" => "This File is not supported.",
			"newJob.ecuNotDetected" => "ECU could not be detected from this File.",
			"newJob.manualCatalogTitle" => "Select Brand and ECU",
			"newJob.manualCatalogHint" => "ECU could not be detected from this File. Select Brand and ECU from the Catalog, then scan again.",
			"newJob.notInCatalog" => "ECU not in the list, or the scan does not show what you need? Ask us on WhatsApp and we check the File for you.",
			"whatsapp.aboutFile" => "Hi TELVOTIA, I need help with a File. {0}",
			"support.whatsapp" => "WhatsApp us",
			"newJob.stepManualCatalog" => "Select Brand & ECU",
			"newJob.scanWithSelection" => "Scan with selection",
			"newJob.manualFileReady" => "File ready — select Brand and ECU to continue.",
			"newJob.manualCatalogScanHint" => "Scan first to see which Solutions apply to this File. You choose Solutions on the next step.",
			"newJob.process" => "Confirm & Process (1 Credit)",
			"newJob.cancel" => "Cancel",
			"newJob.saveForLater" => "Save for later",
			"newJob.back" => "Back",
			"newJob.continue" => "Continue",
			"newJob.loadFailed" => "Could not load the Catalog.",
			"newJob.emptyCatalog" => "The Catalog is empty right now. Try again shortly.",
			"newJob.filesUnit" => "Credits",
			"newJob.pickBrand" => "Select a Brand",
			"newJob.pickEcu" => "Select an ECU",

			"jobDetail.title" => "Solution Job",
			"jobDetail.back" => "Back to Solution Jobs",
			"jobDetail.vehicleRef" => "Vehicle reference",
			"jobDetail.vehicleRefHint" => "Optional — record which vehicle this Solution Job was for.",
			"jobDetail.registrationPlate" => "Registration plate",
			"jobDetail.vinOrChassis" => "VIN / chassis no.",
			"jobDetail.vehicleRefSave" => "Save",
			"jobDetail.vehicleRefSaved" => "Vehicle reference saved.",
			"jobDetail.vehicleRefFailed" => "Could not save vehicle reference.",
			"jobDetail.files" => "Files",
			"jobDetail.original" => "Original File",
			"jobDetail.result" => "Result File",
			"jobDetail.download" => "Download result File",
			"jobDetail.downloadOriginal" => "Download original",
			"jobDetail.downloadFailed" => "Could not download result File.",
			"jobDetail.downloadOriginalFailed" => "Could not download original File.",
			"jobDetail.saveAsTitle" => "Save result File",
			"jobDetail.saveOriginalAsTitle" => "Save original File",
			"jobDetail.saved" => "Saved to {0}",
			"jobDetail.savedVerified" => "SHA-256 verified. Saved to {0}",
			"jobDetail.openFolder" => "Open folder",
			"jobDetail.saveFailed" => "Could not save the File there. Choose another folder and try again.",
			"jobDetail.downloadHashMismatch" => "The downloaded File does not match its SHA-256, so it was not saved. Download it again — if this keeps happening, contact us about this File.",
			"jobDetail.resultNotReady" => "The result File is not ready yet.",
			"jobDetail.copySha" => "Copy",
			"jobDetail.shaCopied" => "Copied",
			"jobDetail.copyFailed" => "Could not copy the SHA-256.",
			"jobDetail.polling" => "Working…",
			"jobDetail.notFound" => "Solution Job not found",
			"jobDetail.notFoundBody" => "It may have been discarded. Your other Solution Jobs are in the list.",
			"jobDetail.loadFailed" => "Could not load this Solution Job.",
			"jobDetail.reconnecting" => "Cannot reach TELVOTIA. Showing the last known status.",
			"jobDetail.noSolutions" => "No Solutions on this Solution Job.",
			"jobDetail.resultPending" => "Not ready yet",
			"jobDetail.resultAbove" => "Download it from the summary above.",
			"jobDetail.integrity" => "SHA-256",
			"jobDetail.integrityHint" => "The app checks the result File against this SHA-256 before saving it. Verify it before flashing.",
			"jobDetail.discard" => "Discard",
			"jobDetail.discardHint" => "Removes this unfinished Solution Job. No Credits are used.",
			"jobDetail.discardFailed" => "Could not discard this Solution Job.",
			"jobDetail.selectSolutions" => "Select the Solutions to apply. Nothing is selected by default.",
			"jobDetail.processNeedsSelection" => "Select at least one Solution to process.",
			"jobDetail.needCredits" => "Scan complete. Buy Credits to process this File — this Solution Job stays in your list until you are ready.",

			"dtc.title" => "DTC clear",
			"dtc.processFailed" => "Could not clear DTC codes.",
			"dtc.clear" => "DTC clear",
			"dtc.hint" => "Scan the result File, select codes to remove, then download the updated File. Does not use Credits. Up to 3 times per File.",
			"dtc.remaining" => "{0} of 3 DTC clears left",
			"dtc.search" => "Search DTC codes",
			"dtc.codes" => "DTC codes",
			"dtc.active" => "Active",
			"dtc.inactive" => "Inactive",
			"dtc.occurrences" => "{0}×",
			"dtc.failed" => "DTC clear failed. The result File is unchanged.",
			"dtc.activeOnly" => "Active only",
			"dtc.select" => "Clear selected codes",
			"dtc.scanning" => "Scanning DTC codes…",
			"dtc.scanningTitle" => "Scanning DTC codes",
			"dtc.scanningHint" => "Reading codes from the result File. Stay on this screen — this does not use Credits.",
			"dtc.processing" => "Clearing selected DTC codes…",
			"dtc.processingTitle" => "Clearing DTC codes",
			"dtc.processingHint" => "Updating the result File with the selected codes. Stay on this screen — this does not use Credits.",
			"dtc.noCodes" => "No DTC codes found on this File.",
			"dtc.noMatches" => "No matching DTC codes.",
			"dtc.selectedCount" => "{0} selected",
			"dtc.showing" => "Showing {0} of {1}",
			"dtc.removed" => "Removed DTC codes",
			"dtc.noneRemoved" => "No DTC codes removed yet.",
			"dtc.scanFailed" => "Could not scan DTC codes.",
			"dtc.needsSelection" => "Select at least one DTC code.",
			"dtc.limitReached" => "DTC clear already used 3 times for this File.",
			"dtc.rescan" => "Scan again",

			"credits.title" => "Credits",
			"credits.balance" => "Credits remaining",
			"credits.ownerHint" => "Each processed File uses 1 Credit. Packs are one-time purchases, stack on your balance and never expire.",
			"credits.packs" => "Credit packs",
			"credits.packOneTime" => "One-time · stackable · never expire",
			"credits.perCredit" => "{0} per Credit",
			"credits.buyPack" => "Buy {0}",
			"credits.buy" => "Buy",
			"credits.loadFailed" => "Could not load Credits.",
			"credits.checkoutFailed" => "Could not start checkout.",
			"credits.ownerOnly" => "Only the Workspace Owner can buy Credit packs.",
			"credits.stripeNotConfigured" => "Checkout is unavailable right now. Try again later or contact support.",
			"credits.browserOpened" => "Browser opened. Complete payment in Stripe — the app opens automatically when you return to telvotia.com.",
			"credits.checkoutCancelled" => "Checkout cancelled. No Credits were added.",
			"credits.pendingTitle" => "Pending checkout",
			"credits.pendingHint" => "Finish payment in the browser. When Stripe sends you back to telvotia.com, the app opens automatically and confirms your pack.",
			"credits.payHelp" => "Having trouble paying? Write to us and we help you finish the purchase.",
			"credits.reasonTitle" => "What stopped you from paying?",
			"credits.reasonHint" => "One tap helps us fix it. Optional.",
			"credits.reason.price" => "Price",
			"credits.reason.vat" => "VAT / tax",
			"credits.reason.method" => "Payment method",
			"credits.reason.invoice" => "Need a company invoice",
			"credits.reason.later" => "Just checking prices",
			"credits.reason.other" => "Something else",
			"credits.reasonThanks" => "Thank you. We read every answer.",
			"whatsapp.payHelp" => "Hi TELVOTIA, I need help buying a Credit pack.",
			"credits.confirm" => "Confirm payment",
			"credits.checkoutExpired" => "This checkout expired after 30 minutes without a payment. Nothing was charged. Buy a pack again whenever you are ready.",
			"credits.checkoutGone" => "This checkout can no longer be confirmed. If you were charged, email support@telvotia.com with your receipt.",
			"credits.pendingKept" => "Could not check your pending checkout right now, so it is kept. Try again in a moment.",
			"credits.finishPendingFirst" => "You have a checkout in progress. Finish it in the browser or dismiss it before buying another pack.",
			"credits.earlierPaymentConfirmed" => "Your earlier checkout was paid and its Credits were added. Buy again if you need more.",
			"credits.openCheckoutManually" => "Could not open your browser. Copy this checkout link into your browser to pay:",
			"credits.copyLink" => "Copy link",
			"credits.copied" => "Link copied.",
			"credits.copyFailed" => "Could not copy the link. Select it and press Ctrl+C.",
			"credits.paymentNotCompleted" => "Payment is not completed yet. Finish checkout in the browser or try again.",
			"credits.completeOk" => "Payment confirmed. Credits added to your balance.",
			"credits.dismissPending" => "Dismiss",
			"credits.pendingDismissed" => "Pending checkout dismissed. No completed payment was found. If you were charged, email support@telvotia.com with your receipt.",
			"credits.continueJob" => "Continue your Solution Job",
			"credits.continueJobHint" => "Your scanned Solution Job is ready to process.",
			"credits.signupAlreadyUsed" => "Free Credits were already used on this PC. Scan is still free; buy a pack to process.",
			"credits.signupNotAvailable" => "Free Credits are not available for this Workspace. Scan is still free; buy a pack to process.",
			"credits.ownerOnlyHint" => "Only the Workspace Owner can buy Credit packs. Ask the Owner to buy a pack.",
			"nav.creditsLow" => "Buy Credits",
			"contact.fileSubject" => "Help with a File",
			"contact.fileMessage" => "What happened: {0}",
			"contact.fileName" => "File: {0}",
			"credits.history" => "Purchases",
			"credits.historyEmpty" => "No purchases in this range.",
			"credits.historyLoadFailed" => "Could not load this history.",
			"credits.usage" => "Usage",
			"credits.usageEmpty" => "No Credits used in this range.",
			"credits.usageHint" => "Credits used when a Solution Job completes.",
			"credits.filterFrom" => "From",
			"credits.filterTo" => "To",
			"credits.colWhen" => "When",
			"credits.colItem" => "Item",
			"credits.colFiles" => "Credits",
			"credits.colJob" => "Solution Job",

			"settings.title" => "Settings",
			"settings.profile" => "Profile",
			"settings.displayName" => "Display name",
			"settings.email" => "Email",
			"settings.workspace" => "Workspace",
			"settings.workspaceName" => "Workspace name",
			"settings.save" => "Save",
			"settings.saved" => "Settings saved.",
			"settings.saveFailed" => "Could not save profile.",
			"settings.workspaceSaveFailed" => "Profile saved, but Workspace name could not be updated.",
			"settings.displayNameRequired" => "Display name is required.",
			"settings.workspaceNameRequired" => "Workspace name is required.",
			"settings.preferences" => "Preferences",
			"settings.timezone" => "Time zone",
			"settings.timezoneHint" => "Dates and times in the app are shown in this time zone. Data is stored in UTC.",
			"settings.timezoneSaved" => "Time zone updated.",
			"settings.account" => "Account",
			"settings.passwordHint" => "After a password change you sign in again with the new password.",
			"settings.changePassword" => "Change password",
			"settings.currentPassword" => "Current password",
			"settings.newPassword" => "New password",
			"settings.confirmPassword" => "Confirm new password",
			"settings.passwordUpdated" => "Password updated — sign in with your new password.",
			"settings.passwordFailed" => "Current password is incorrect.",
			"settings.passwordRequired" => "Enter your current and new password.",
			"settings.passwordError" => "Could not update your password. Try again.",
			"settings.passwordTooShort" => "Password must be at least 8 characters.",
			"settings.passwordMismatch" => "New passwords do not match.",
			"settings.signOut" => "Sign Out",
			"settings.hexDiscardSignOut" => "You have unsaved Hex Editor changes. Signing out discards them.",
			"settings.hexDiscardPassword" => "You have unsaved Hex Editor changes. Changing your password signs you out and discards them. Select Change password again to continue.",
			"settings.signOutConfirm" => "Sign out of TELVOTIA on this PC? Your email stays filled in; your password is not remembered.",
			"settings.about" => "About",
			"settings.aboutApp" => "TELVOTIA for Windows",
			"settings.version" => "Version {0}",

			"contact.title" => "Contact",
			"contact.intro" => "Send a message from the app, or email us directly — whichever you prefer.",
			"contact.formTitle" => "Send a message",
			"contact.formHint" => "We reply to the email on your Workspace account.",
			"contact.subject" => "Subject",
			"contact.message" => "Message",
			"contact.send" => "Send message",
			"contact.sent" => "Message sent. We will get back to you by email.",
			"contact.sendFailed" => "Could not send your message. Email support@telvotia.com instead.",
			"contact.subjectRequired" => "Subject is required.",
			"contact.messageRequired" => "Message is required.",
			"contact.emailTitle" => "Email support",
			"contact.emailHint" => "Prefer your own mail app? Write to this address anytime.",
			"contact.openMail" => "Open email app",
			"contact.mailtoFailed" => "Could not open your email app. Copy support@telvotia.com manually.",
			"auth.forgotTitle" => "Reset your password",
			"auth.forgotHint" => "Check your email and open the reset link on the web, then sign in.",
			"auth.forgotSend" => "Send reset link",
			"auth.forgotOk" => "If an account exists for this email, a reset link was sent.",
			"auth.forgotFailed" => "Could not send reset email.",
			"auth.backSignIn" => "Back to Sign In",

			"job.status.uploaded" => "File uploaded",
			"job.status.scanning" => "Scanning",
			"job.status.priced" => "Scanned",
			"job.status.processing" => "Processing",
			"job.status.completed" => "Completed",
			"job.status.failed" => "Failed",
			"solution.status.selected" => "Selected",
			"solution.status.confirmed" => "Available",
			"solution.status.applied" => "Applied",
			"solution.status.failed" => "Not applied",
			"solution.status.unavailable" => "Not available",

			// Hex Editor
			"hex.title" => "Hex Editor",
			"hex.hint" => "Compare up to two Files. They open read-only; edits stay on this device.",
			"hex.open" => "Open File",
			"hex.close" => "Close",
			"hex.export" => "Export File",
			"hex.sideBySide" => "Side by side",
			"hex.stacked" => "Stacked",
			"hex.viewHex" => "Hex",
			"hex.view2d" => "2D",
			"hex.bit8" => "8",
			"hex.bit16" => "16",
			"hex.bit32" => "32",
			"hex.hilo" => "HiLo",
			"hex.lohi" => "LoHi",
			"hex.first" => "First difference",
			"hex.previous" => "Previous difference (Shift+F6)",
			"hex.next" => "Next difference (F6)",
			"hex.last" => "Last difference",
			"hex.goto" => "Go to offset (Ctrl+G)",
			"hex.go" => "Go",
			"hex.search" => "Find bytes or text (Ctrl+F)",
			"hex.searchHex" => "Hex",
			"hex.searchText" => "ASCII",
			"hex.searchHexHint" => "AA BB ??",
			"hex.searchAsciiHint" => "Text",
			"hex.find" => "Find next",
			"hex.undo" => "Undo",
			"hex.copy" => "Copy hex (Ctrl+C)",
			"hex.diffBytes" => "{0} bytes differ",
			"hex.diffNone" => "Files match",
			"hex.needTwo" => "Open two Files to compare differences.",
			"hex.noFile" => "No File open",
			"hex.resultPending" => "Result File is not ready yet.",
			"hex.tooLarge" => "File is larger than 32 MB. The Hex Editor opens Files up to 32 MB.",
			"hex.emptyFile" => "File is empty.",
			"hex.openFailed" => "Could not open File.",
			"hex.exportFailed" => "Could not export File.",
			"hex.saved" => "Saved to {0}",
			"hex.replaceBody" => "This File has unsaved changes. Replacing it discards those changes.",
			"hex.closeBody" => "This File has unsaved changes. Closing it discards those changes.",
			"hex.jobReplaceBody" => "This Solution Job replaces both Files. Unsaved changes will be lost.",
			"hex.replace" => "Replace",
			"hex.cancel" => "Cancel",
			"hex.unsaved" => "Unsaved",
			"hex.copied" => "Hex copied.",
			"hex.copyFailed" => "Could not copy hex.",
			"hex.searchNone" => "No match.",
			"hex.searchBad" => "Enter hex bytes such as AA BB ?? (?? matches any byte).",
			"hex.gotoBad" => "Enter a hex offset such as 1A2F or 0x1A2F, or # and a decimal offset such as #6703.",
			"hex.gotoRange" => "Offset is outside this File.",
			"hex.diffAt" => "{0} bytes at {1}",
			"hex.undoNone" => "Nothing to undo.",
			"hex.loading" => "Opening Files…",
			"hex.loadFailed" => "Could not open this Solution Job.",
			"hex.exportPane" => "Export {0}",
			"hex.exportWarning" => "This File was changed in the Hex Editor. Checksums are NOT corrected — flashing it can damage the ECU.",
			"hex.exportAnyway" => "Export anyway",
			"hex.discard" => "Discard changes",
			"hex.bytes" => "{0} bytes",
			"hex.openFilter" => "Binary Files (*.bin;*.ori)|*.bin;*.ori|All Files (*.*)|*.*",
			"hex.exportFilter" => "Binary Files (*.bin)|*.bin|All Files (*.*)|*.*",
			"hex.roleOriginal" => "Original",
			"hex.roleResult" => "Result",
			"hex.slotA" => "File A",
			"hex.slotB" => "File B",
			"hex.changed" => "Changed",
			"hex.edit" => "Edit",
			"hex.editTip" => "Edit bytes: type hex digits at the cursor. Changes stay on this device until you export.",
			"hex.editOn" => "Editing: typed hex digits change the selected File on this device.",
			"hex.readOnly" => "Read-only",
			"hex.readOnlyHint" => "Files are read-only. Turn on Edit to change bytes.",
			"hex.signed" => "Signed",
			"hex.signedTip" => "Read values as signed numbers, also in the 2D graph.",
			"hex.details" => "Values and differences",
			"hex.showDetails" => "Show values and differences",
			"hex.hideDetails" => "Hide values and differences",
			"hex.valuesTitle" => "Values at cursor",
			"hex.offsetAt" => "Offset {0} · {1}",
			"hex.colType" => "Type",
			"hex.colDiff" => "Change",
			"hex.colPercent" => "%",
			"hex.u8" => "u8",
			"hex.s8" => "s8",
			"hex.u16" => "u16",
			"hex.s16" => "s16",
			"hex.u32" => "u32",
			"hex.s32" => "s32",
			"hex.f32" => "float32",
			"hex.orderHiLo" => "16/32-bit values read HiLo (high byte first).",
			"hex.orderLoHi" => "16/32-bit values read LoHi (low byte first).",
			"hex.noValue" => "—",
			"hex.diffListTitle" => "Differences",
			"hex.diffOf" => "Difference {0} of {1}",
			"hex.diffOne" => "1 difference",
			"hex.diffMany" => "{0} differences",
			"hex.diffNoMore" => "No more differences",
			"hex.sizeMismatch" => "Sizes differ: {0} vs {1} bytes",
			"hex.colOffset" => "Offset",
			"hex.colLength" => "Length",
			"hex.colPreview" => "{0} → {1}",
			"hex.diffTruncated" => "The list shows the first {0} differences. F6 still moves through all of them.",
			"hex.findPrevious" => "Previous match (Shift+F3)",
			"hex.searchWrapped" => "Search wrapped to the start.",
			"hex.searchWrappedEnd" => "Search wrapped to the end.",
			"hex.searchAscii" => "Text search finds ASCII characters only. Use Hex to find other bytes.",
			"hex.searchEmpty" => "Enter bytes or text to find.",
			"hex.gotoHint" => "1A2F, 0x1A2F or #6703",
			"hex.copiedBytes" => "{0} bytes copied as hex.",
			"hex.copyTooLarge" => "Select at most 1 MB to copy.",
			"hex.resultFailed" => "This Solution Job failed, so there is no result File.",
			"hex.refresh" => "Refresh",
			"hex.dropHint" => "Drop a File here or use Open File.",
			"hex.dropHere" => "Drop to open here",
			"hex.selected" => "{0} bytes selected",
			"hex.keys" => "Hex Editor keys: arrows move, F6 next difference, Ctrl+G go to offset",
			_ => key,
		};

	/// <summary>
	/// Picks the job-list period label from a length in days. 7, 14 and 30 have their own keys, and
	/// 365 is labelled "Last 12 months" rather than in days. Any other value bypasses T and builds
	/// English text straight from the number, so 60 gives "60 days". A new period therefore needs
	/// both a table key and an arm here to get a "Last …" label.
	/// </summary>
	public string JobPeriodLabel(int days) => days switch
	{
		7 => T("jobs.last7"),
		14 => T("jobs.last14"),
		30 => T("jobs.last30"),
		365 => T("jobs.last365"),
		_ => $"{days} days",
	};


	/// <summary>Signup grant notes; null when absent or unexpected.</summary>
	public string? SignupGrantNote(string? status) =>
		status?.Trim().ToLowerInvariant() switch
		{
			"already_used_on_this_pc" => T("credits.signupAlreadyUsed"),
			"not_available" => T("credits.signupNotAvailable"),
			_ => null,
		};

	/// <summary>
	/// Exact decimal comparison with 1 chooses the singular, so 1 and 1.0m give "Credit", while 0,
	/// 2 and 0.5 all give "Credits".
	/// </summary>
	public string CreditUnit(decimal count) =>
		count == 1 ? T("common.credit") : T("common.credits");

	/// <summary>
	/// Builds "{n} Credit" or "{n} Credits" using the invariant culture, so the number's text does
	/// not depend on the user's regional settings. The "0" custom format writes the value with no
	/// decimal places and rounds any fraction away. Singular or plural is chosen from the unrounded
	/// count. For example, 1 gives "1 Credit" and 25 gives "25 Credits".
	/// </summary>
	public string CreditCount(decimal count) =>
		string.Format(
			CultureInfo.InvariantCulture,
			count == 1 ? T("common.creditCountOne") : T("common.creditCount"),
			count.ToString("0", CultureInfo.InvariantCulture));

	/// <summary>
	/// Three cases by count. Zero or any negative number gives the "used today's free scans"
	/// sentence, and exactly 1 gets its own singular sentence. Anything higher fills the plural
	/// template, so 3 gives "3 free scans left today." The number is formatted with the current
	/// culture here, unlike in CreditCount.
	/// </summary>
	public string FreeScansLeft(int remaining) =>
		remaining <= 0
			? T("newJob.freeScansNone")
			: remaining == 1
				? T("newJob.freeScanOneLeft")
				: string.Format(T("newJob.freeScansLeft"), remaining);

	/// <summary>
	/// Reduces a registration result to one message by switching on its Failure kind. Only the
	/// Validation kind reads the server's problem body, through Problem422Message. Every kind not
	/// named in the switch falls to the generic "could not create your Workspace" text.
	/// </summary>
	public string RegisterFailure(Services.RegisterOutcome outcome)
	{
		// The Validation arm falls back to the standard "check your details" copy when
		// Problem422Message returns null, so this switch never yields null.
		return outcome.Failure switch
		{
			Services.RegisterFailureKind.EmailTaken => T("auth.emailTaken"),
			Services.RegisterFailureKind.RateLimited => T("auth.rateLimited"),
			Services.RegisterFailureKind.Network => T("error.network"),
			Services.RegisterFailureKind.Validation => Problem422Message(outcome.Problem) ?? T("auth.registerInvalid"),
			_ => T("auth.registerFailed"),
		};
	}

	/// <summary>
	/// Derives a sign-up message from the server's validation problem. It returns null only when
	/// there is no problem or the problem has no Errors collection.
	/// </summary>
	private string? Problem422Message(Shared.Api.ApiProblemResponse? problem)
	{
		// The null-conditional access handles both a null problem and a problem whose Errors is
		// null, so the check below covers both cases.
		var errors = problem?.Errors;
		// Returning null here lets RegisterFailure show its own "check your details" copy instead.
		if (errors is null)
			return null;

		// Field names are checked in a fixed order, so a response that flags both password and
		// email reports only the password message. The server's wording for these two fields is
		// replaced with the app's copy, which matches the 8-character rule given in the sign-up
		// hint.
		if (errors.ContainsKey("password"))
			return T("auth.passwordTooShort");
		// An email error alone maps to the app's own invalid-address text, whatever message the
		// server attached to that field.
		if (errors.ContainsKey("email"))
			return T("auth.emailInvalid");

		// Flattens the message lists of all fields in enumeration order and takes the first
		// message that is not blank or whitespace. raw is null when no field has usable text.
		var raw = errors.Values.SelectMany(v => v).FirstOrDefault(m => !string.IsNullOrWhiteSpace(m));
		// When the only field is "request", its message is treated as a generic request error and
		// replaced with the standard copy. For example, a lone request error reading "Body could
		// not be parsed" shows "Check your details and try again." instead.
		if (raw is not null && errors.Count == 1 && errors.ContainsKey("request"))
			return T("auth.registerInvalid");

		// For any other field, the server's first message is shown word for word; with no usable
		// message the standard copy is used. This method therefore returns a string whenever
		// Errors exists.
		return raw ?? T("auth.registerInvalid");
	}

	/// <summary>
	/// Maps a job status code to its label by exact match, so "priced" reads as "Scanned". An
	/// unknown code is shown as received rather than hidden, so a status missing from this switch
	/// still appears as its raw text.
	/// </summary>
	public string JobStatus(string status) => status switch
	{
		"uploaded" => T("job.status.uploaded"),
		"scanning" => T("job.status.scanning"),
		"priced" => T("job.status.priced"),
		"processing" => T("job.status.processing"),
		"completed" => T("job.status.completed"),
		"failed" => T("job.status.failed"),
		_ => status ?? "",
	};

	/// <summary>
	/// Follows the same pattern as JobStatus, but an unknown solution status yields an empty string
	/// and shows nothing. "confirmed" reads as "Available" and "failed" as "Not applied".
	/// </summary>
	public string SolutionStatus(string status) => status switch
	{
		"selected" => T("solution.status.selected"),
		"confirmed" => T("solution.status.confirmed"),
		"applied" => T("solution.status.applied"),
		"failed" => T("solution.status.failed"),
		"unavailable" => T("solution.status.unavailable"),
		_ => "",
	};

	/// <summary>
	/// Fills the size-limit template from UploadLimits.MaxFileMegabytes, so the shown limit always
	/// follows that value; it is formatted with the current culture. MapError reuses this method
	/// for the file_too_large code.
	/// </summary>
	public string FileTooLarge() => string.Format(T("newJob.fileTooLarge"), Services.UploadLimits.MaxFileMegabytes);

	/// <summary>Clear screen errors: never show backend job_failed for DTC clear.</summary>
	public string DtcError(string? code) =>
		string.IsNullOrWhiteSpace(code) || code.Trim() == "job_failed"
			? T("dtc.failed")
			: MapError(code.Trim()) ?? T("dtc.failed");
	/// <summary>
	/// Chooses one message from a code or message, an optional detail and an optional fallback. It
	/// tries, in order: a known code in codeOrMessage, a known code in detail, detail as readable
	/// text, codeOrMessage as readable text, and finally fallback or the generic job-failed copy.
	/// Text counts as readable only when LooksLikeErrorCode rejects it, so unmapped snake_case
	/// codes are never shown to the user.
	/// </summary>
	public string ApiError(string? codeOrMessage, string? detail = null, string? fallback = null)
	{
		// A recognised code wins even when a detail is also present. For example, ("rate_limited",
		// "Slow down") gives the app's rate-limit copy, not "Slow down".
		var mapped = MapError(codeOrMessage);
		// Returning early keeps a mapped message from being replaced by raw detail text further
		// down.
		if (mapped is not null)
			return mapped;

		// A code sent in detail is still recognised: (null, "checkout_expired") gives the
		// expired-checkout copy.
		mapped = MapError(detail);
		// Checking the second known-code source before any raw text means a code in detail beats a
		// readable codeOrMessage.
		if (mapped is not null)
			return mapped;

		// Detail is tried as text before codeOrMessage, so ("unknown_code", "Server is busy")
		// shows "Server is busy".
		if (!string.IsNullOrWhiteSpace(detail) && !LooksLikeErrorCode(detail))
			return detail;

		// codeOrMessage is shown as it is only when it reads as text. ("Quota exceeded", null)
		// returns "Quota exceeded", while ("quota_exceeded", null) falls through to the fallback.
		if (!string.IsNullOrWhiteSpace(codeOrMessage) && !LooksLikeErrorCode(codeOrMessage))
			return codeOrMessage;

		// Reached when nothing is known or readable. Without a caller fallback the result is
		// "Solution Job failed.".
		return fallback ?? T("newJob.failed");
	}

	/// <summary>
	/// Stricter than ApiError: only known codes from code or detail are used, and any other server
	/// text is ignored in favour of the caller's key. For example, (null, "Some text",
	/// "credits.loadFailed") gives "Could not load Credits.". If fallbackKey is not in the table, T
	/// returns the key itself.
	/// </summary>
	public string ApiErrorOrKey(string? code, string? detail, string fallbackKey) =>
		MapError(code) ?? MapError(detail) ?? T(fallbackKey);

	/// <summary>Map API error codes to user copy. Returns null when unknown.</summary>
	private string? MapError(string? value)
	{
		// Trimming lets codes with surrounding spaces or line breaks still match. A null value
		// stays null and reaches the default arm, so callers may pass optional strings directly.
		var code = value?.Trim();

		// After the trim, matching is exact and case-sensitive, so only the lowercase codes listed
		// here are recognised. Several codes share one message. The four Stripe configuration
		// codes all give the checkout-unavailable text, and checkout_not_found and
		// checkout_not_started both give the checkout-gone text. job_failed maps to the generic
		// job-failed copy; DtcError checks for that code before calling here so that this copy is
		// never shown on the DTC screen. A null result means the code is unknown, and callers then
		// try other sources.
		return code switch
		{
			"network_unreachable" => T("error.network"),
			"rate_limited" => T("auth.rateLimited"),
			"email_taken" => T("auth.emailTaken"),
			"telvotia_insufficient_credits" => T("newJob.insufficientFiles"),
			"free_scan_limit_reached" => T("newJob.freeScansNone"),
			"service_temporarily_unavailable" => T("newJob.serviceUnavailable"),
			"unsupported_file" => T("newJob.unsupportedFile"),
			"ecu_not_detected" => T("newJob.ecuNotDetected"),
			"no_modification_applied" => T("newJob.noModification"),
			"file_too_large" => FileTooLarge(),
			"job_failed" => T("newJob.failed"),
			"hash_mismatch" => T("newJob.hashMismatch"),
			"job_not_completed" => T("jobDetail.resultNotReady"),
			"dtc_limit_reached" => T("dtc.limitReached"),
			"dtc_not_available" => T("dtc.scanFailed"),
			"owner_required" => T("credits.ownerOnly"),
			"platform_user_not_allowed" => T("auth.platformNotAllowed"),
			"stripe_price_not_configured" => T("credits.stripeNotConfigured"),
			"stripe_return_url_missing" => T("credits.stripeNotConfigured"),
			"stripe_invalid_price_id" => T("credits.stripeNotConfigured"),
			"stripe_not_configured" => T("credits.stripeNotConfigured"),
			"stripe_checkout_failed" => T("credits.checkoutFailed"),
			"credit_pack_not_found" => T("credits.checkoutFailed"),
			"payment_not_completed" => T("credits.paymentNotCompleted"),
			"checkout_not_found" => T("credits.checkoutGone"),
			"checkout_not_started" => T("credits.checkoutGone"),
			"checkout_expired" => T("credits.checkoutExpired"),
			"invalid_password" => T("settings.passwordFailed"),
			"contact_send_failed" => T("contact.sendFailed"),
			"workspace_suspended" => T("auth.workspaceSuspended"),
			"account_disabled" => T("auth.accountDisabled"),
			_ => null,
		};
	}
	/// <summary>
	/// Lets ApiError keep raw codes off screen. Text counts as a code when it contains an
	/// underscore and no space, using ordinal character checks. So "stripe_checkout_failed" is a
	/// code, while "Invalid request" and "user_id is missing" count as readable. A single word with
	/// no underscore, such as "Forbidden", also counts as readable and is shown.
	/// </summary>
	private static bool LooksLikeErrorCode(string value) =>
		value.Contains('_', StringComparison.Ordinal) && !value.Contains(' ', StringComparison.Ordinal);
}
