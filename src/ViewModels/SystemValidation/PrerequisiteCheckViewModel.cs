namespace EmbeddedUI.ViewModels.SystemValidation
{
    public class PrerequisiteCheckViewModel
    {
    }
}
