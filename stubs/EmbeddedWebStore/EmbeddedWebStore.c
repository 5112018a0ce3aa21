/* Stands in for the native embedded web store (a billing service) behind 010's WebStore. It answers
   unpaid: a purchase buys no key and calls nobody back. Built by stubs/NativeStub.targets. */

typedef int (*ActivateLicenseKeys)(const char* licenseKeys);

/* Returns the number of keys bought (none); bought keys would go to activate. */
int EmbeddedWebStore_PurchaseWithActivation(const char* product, const char* licenseKeys, const char* version, const char* source, ActivateLicenseKeys activate)
{
	return 0;
}
