/*
 * Declares a protected static GetVersionInfo method whose body is empty.
 */
using UnityEngine;

public class BundleVersionBindings
{
    protected static void GetVersionInfo()
    {
    }
}
