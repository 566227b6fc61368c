/*
 * Login form model: the annotations drive field prompts, validation messages and which fields the
 * form shows. Both setters trim input. Fingerprint is an SHA1-based value built from Login, Pwd
 * and Lang. GetRequest produces the copy to send, with a hashed password and the current language.
 */
using Nexsoft.Core.Utilities.Fingerprint;
using selvaRex.Mobile.Lib.Helpers;

using System.ComponentModel.DataAnnotations;

using DisplayOptions = Syncfusion.Maui.DataForm.DataFormDisplayOptionsAttribute;

namespace selvaRex.Mobile.Lib.Models;

public class LoginModel
{
    static readonly Func<LoginModel, string> fingerprintBuilder = FingerprintBuilder<LoginModel>
        .Builder()
        .For(x => x.Login)
        .For(x => x.Pwd)
        .For(x => x.Lang)
        .Build(Algorithms.SHA1);

    private string login = string.Empty;
    private string pwd = string.Empty;

    /// <summary>
    /// Assigns through the properties so the trimming setters run; Trim would throw on a null
    /// value.
    /// </summary>
    public LoginModel()
    {
        Login = string.Empty;
        Pwd = string.Empty;
    }

    [Display(Prompt = "Entrez votre login", Name = "Login")]
    [DisplayOptions(ColumnSpan = 3)]
    [Required(ErrorMessage = "Entrer le login")]
    public string Login
    {
        get => login;
        set => login = value.Trim();
    }

    [Display(Prompt = "Entrez votre mot de passe", Name = "Mot de passe")]
    [DataType(DataType.Password)]
    [Required(ErrorMessage = "Entrer le mot de passe")]
    public string Pwd
    {
        get => pwd;
        set => pwd = value.Trim();
    }


    [Display(AutoGenerateField = false)]
    public string? Lang { get; set; }

    [Display(AutoGenerateField = false)]
    public string Fingerprint => fingerprintBuilder(this);

    /// <summary>
    /// Builds a new model rather than changing this one, so the typed password stays unhashed here.
    /// </summary>
    public LoginModel GetRequest() => new LoginModel
    {
        Login = Login,
        Pwd = Pwd.HashPassword(),
        Lang = LocalizationResourceManager.Instance.CurrentLanguage
    };
}
