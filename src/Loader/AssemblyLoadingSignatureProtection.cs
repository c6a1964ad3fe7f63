/*
 * Two-valued flag for signature protection on assembly loading; Unprotected is zero.
 */
#pragma warning disable 1591

namespace PelviMex.Loader
{
    internal enum AssemblyLoadingSignatureProtection
    {
        Unprotected = 0,
        Protected,
    }
}
