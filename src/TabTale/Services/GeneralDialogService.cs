namespace TabTale
{
    // The framework's general dialog service: StartCommand injects it and calls nothing on it.
    public interface IGeneralDialogService
    {
    }

    public class GeneralDialogService : IGeneralDialogService
    {
    }
}
