/* Stands in for the native eSellerate engine (the eWeb client DLL) and its activation, blacklist,
   update and store servers, which 007's NativeMethods call. A licence-server stand-in: it knows
   no serial and reaches no server, so activation, validation, confirmation and purchase always
   fail with an engine code that eWeb.CheckResult maps to its message. Built by stubs/NativeStub.targets. */
#include <ctype.h>
#include <stddef.h>
#include <time.h>

#define NOT_IN_SYSTEM     0xE0050004 /* This serial number does not exist within the eSellerate system. */
#define NOT_ACTIVATED     0xE0050001 /* The serial number was not activated on the current machine. */
#define MISSING_KEY       0xE0D25006 /* Missing activation key. */
#define DENIED            0xE0A25012 /* Activation request denied. */
#define NO_SERVER         0xE0020000 /* Server connection failure. */
#define INCOMPLETE        0xE0000004 /* Purchase incomplete. */

/* Days since 1 January 2000, the engine's date unit. */
int eWeb_Today(void) { return (int)((time(NULL) - 946684800) / 86400); }

/* Upper case, blanks dropped; the output buffer is as long as the input. */
void eSellerate_StandardizeSerialNumber(const char* serial, char* output)
{
	if (serial == NULL || output == NULL) return;
	for (; *serial; serial++)
		if (!isspace((unsigned char)*serial)) *output++ = (char)toupper((unsigned char)*serial);
	*output = 0;
}

/* 0 means invalid: without the publisher's key algorithm no serial validates (nor has a date). */
short eSellerate_ValidateSerialNumber(const char* serial, const char* nameKey, const char* extraKey, const char* publisherKey) { return 0; }

int eWeb_SilentCheckForUpdate(const char* id, const char* sku, const char* preview, int ask, const char* tracking) { return (int)NO_SERVER; }

static int refuse(const char* activationID, const char* serial)
{
	if (serial == NULL) return (int)NOT_IN_SYSTEM;
	return (int)(activationID == NULL ? MISSING_KEY : DENIED);
}

int eWeb_ActivateSerialNumber(const char* publisher, const char* activationID, const char* serial, int ask) { return refuse(activationID, serial); }
int eWeb_ManualActivateSerialNumber(const char* publisher, const char* activationID, const char* serial, const char* preface, const char* options) { return refuse(activationID, serial); }
int eWeb_ValidateActivation(const char* publisher, const char* activationID, const char* serial) { return (int)NOT_ACTIVATED; }
int eWeb_DateActivation(const char* publisher, const char* activationID, const char* serial) { return (int)NOT_ACTIVATED; }
int eWeb_DeactivateSerialNumber(const char* publisher, const char* activationID, const char* serial, int ask) { return (int)NOT_ACTIVATED; }
int eWeb_ConfirmSerialNumber(const char* publisher, const char* serial, int ask) { return (int)NOT_IN_SYSTEM; }

/* Nothing is bought, so no result data is made: no orders, no attributes, nothing to free. */
int eWeb_Purchase(const char* eSellerID, const char* sku, const char* country, const char* affiliate, const char* coupon,
	const char* registrationName, const char* promptedValue, const char* activationID, const char* tracking, unsigned char** resultData)
{
	*resultData = NULL;
	return (int)INCOMPLETE;
}
int eWeb_GetOrderCount(unsigned char* resultData) { return 0; }
const char* eWeb_GetOrderItemAttribute(unsigned char* resultData, int index, const char* name) { return NULL; }
void eWeb_DisposeResultData(unsigned char* resultData) { }
