/*
 * Declares an IPlugin implementation with no members of its own.
 */
using WelvaRo.Core;

namespace WelvaRo.ViewModels;

public class HabilitaEpNet:IPlugin
{}
