/*
 * Stand-in for the maker's AipActivation.dll, the native library that checks product keys. The
 * real library can't be had; this one has the four exports that ActivationHelper and
 * ActivationHelper2 call, in the shapes their delegates and DllImports give (stdcall, names
 * undecorated). It stands in for a licence check, so it always refuses: verify_key_aip2 answers
 * NotValidKey for every key, and the other exports leave their output buffers empty. It makes,
 * decodes and accepts no key.
 *
 * Build (32-bit, as the Burn engine that hosts BundleGUI is a 32-bit process):
 *   i686-w64-mingw32-gcc -shared -O2 -s -o AipActivation.dll AipActivation.c -Wl,--kill-at -Wl,--no-insert-timestamp
 */

#define EXPORT __declspec(dllexport)

/* KeyVerifyResult.NotValidKey */
#define NOT_VALID_KEY 1

EXPORT void __stdcall decode_product_key(const char *product_key, char *guid_value, char *type,
    int *deactivate_limit, int *edition, int *major_version, int *region, int *unit_range,
    char *features, char *languages, int *install_limit)
{
}

EXPORT void __stdcall encode_prodect_key_registry(const char *product_key_source, char *product_key_target)
{
}

EXPORT void __stdcall decode_prodect_key_registry(const char *product_key_source, char *product_key_target)
{
}

EXPORT int __stdcall verify_key_aip2(const char *product_key, int upgrade)
{
    return NOT_VALID_KEY;
}
