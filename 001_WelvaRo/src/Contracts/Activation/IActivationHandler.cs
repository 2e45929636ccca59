/*
 * A handler that says whether it applies, then runs asynchronously.
 */
namespace WelvaRo.Contracts.Activation;

public interface IActivationHandler
{
    bool CanHandle();

    Task HandleAsync();
}
