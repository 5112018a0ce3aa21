/* Stands in for the native embedded web store (a billing service) behind 010's WebStore. It answers
   unpaid: a purchase buys no key and calls nobody back, unless a test's own call to
   EmbeddedWebStore_SetPaidKeys has set the keys ("A;B") that the buyer pays for. Built by
   stubs/NativeStub.targets. */
#include <stdlib.h>
#include <string.h>

typedef int (*ActivateLicenseKeys)(const char* licenseKeys);

static char* paidKeys;

void EmbeddedWebStore_SetPaidKeys(const char* licenseKeys)
{
	free(paidKeys);
	paidKeys = licenseKeys != NULL && *licenseKeys ? strdup(licenseKeys) : NULL;
}

/* Returns the number of keys bought; they go to activate, ';'-separated. */
int EmbeddedWebStore_PurchaseWithActivation(const char* product, const char* licenseKeys, const char* version, const char* source, ActivateLicenseKeys activate)
{
	int bought = 1;
	const char* c;
	if (paidKeys == NULL) return 0;
	for (c = paidKeys; *c; c++) bought += *c == ';';
	activate(paidKeys);
	return bought;
}
