/*
 * A single call that opens a given address in the browser.
 */
namespace WelvaRo.Contracts.Services;

public interface ISystemService
{
    void OpenInWebBrowser(string url);
}
