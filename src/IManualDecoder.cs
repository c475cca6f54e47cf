/*
 * Models an interactive decoding session. Events let the decoder ask the host for QR-code
 * authentication, password login, a captcha, a file choice, a method choice or a notification, and
 * the matching methods carry the answers or actions back. Separate events mark the pre-decode,
 * decode and post-decode stages, and Decoded holds whether decoding has happened.
 */
using System;
using System.Collections.Generic;

using VALMELOR.Media;
using Newtonsoft.Json.Linq;

namespace VALMELOR.Logical;

public interface IManualDecoder
{
    bool Decoded { get; set; }

    event EventHandler<QrAuthContext> QrCodeAuthRequired;
    event EventHandler<object> QrCodeAuthDoneRequired;
    event EventHandler QrCodeAuthCancelRequired;
    event EventHandler<string> NotifyRequired;
    event EventHandler<Interactaction> PasswordLoginRequired;

    event EventHandler PreDecode;
    event EventHandler Decode;
    event EventHandler PostDeocde;

    
    event EventHandler<Interactaction> ChooseDecodeMethodRequired;
    event EventHandler<Interactaction> ChooseFileRequired;
    event EventHandler<Interactaction> CaptchaRequired;
    
    IEnumerable<ManualDecodeMethodDescription> SupportMethods { get; }
    void OrCodeAuth(QrAuthContext ctx);
    void QrCodeAuthDone(Object status);
    void StartDecode();
    void QrCodeAuthCancel();
    void GetLoginCred(LoginCred cred);
    void Captcha(Object captcha);
    void Notify(string message);
    ManualDecodeMethod GetDecodeMethod();
    string GetFile(string title);
}

/// <summary>
/// Unknown is 0, so it is the default value of an uninitialized field of this type.
/// </summary>
public enum ManualDecodeMethod {
    Unknown = 0,
    ScanOcr = 1,
    ScanMemoryFile = 2,
    PASSWORD = 3
}

public class QrAuthContext
{
}

public class Interactaction
{
}

public class ManualDecodeMethodDescription
{
}

public class LoginCred
{
}
