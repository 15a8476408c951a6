/*
 * Declares a parameterless void callback type for showing an ad.
 */
namespace General.UI
{
    public delegate void ShowAdDelegate();
}
