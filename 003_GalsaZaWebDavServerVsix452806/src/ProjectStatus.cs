/*
 * Result of GetProjectStatus; only WebDavCanBeAdded enables commands and runs the wizard.
 */
namespace GalsaZa.WebDav.Server.Vsix4_5_2806
{
    public enum ProjectStatus
    {
        WebDavAlreadyAdded = 0,
        WebDavCanBeAdded = 1,
        WrongProjectType = 2,
        WrongLanguage = 3
    };
}
