/*
 * One call that gives the program's version as a Version.
 */
namespace WelvaRo.Contracts.Services;

public interface IApplicationInfoService
{
    Version GetVersion();
}
