/* Stand-in for winscard.dll as Pcsc.cs declares it (32-bit Windows signatures: contexts, handles
 * and lengths as 32-bit int, SCARD_IO_REQUEST with int fields). Each called function hands the
 * work to pcsc-lite's libpcsclite.so.1, opened with dlopen since the names are the same, and
 * converts the types to pcsc-lite's 64-bit longs. The virtual reader refuses
 * SCardGetAttrib(SCARD_ATTR_ATR_STRING); that attribute is answered with the ATR that SCardStatus
 * reports. */
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <PCSC/pcsclite.h>
#include <PCSC/reader.h>

/* pcsc-lite's own signatures, reached through dlsym. */
typedef LONG (*establish_fn)(DWORD, LPCVOID, LPCVOID, LPSCARDCONTEXT);
typedef LONG (*release_fn)(SCARDCONTEXT);
typedef LONG (*list_fn)(SCARDCONTEXT, LPCSTR, LPSTR, LPDWORD);
typedef LONG (*connect_fn)(SCARDCONTEXT, LPCSTR, DWORD, DWORD, LPSCARDHANDLE, LPDWORD);
typedef LONG (*disconnect_fn)(SCARDHANDLE, DWORD);
typedef LONG (*transmit_fn)(SCARDHANDLE, const SCARD_IO_REQUEST *, LPCBYTE, DWORD, SCARD_IO_REQUEST *, LPBYTE, LPDWORD);
typedef LONG (*getattrib_fn)(SCARDHANDLE, DWORD, LPBYTE, LPDWORD);
typedef LONG (*status_fn)(SCARDHANDLE, LPSTR, LPDWORD, LPDWORD, LPDWORD, LPBYTE, LPDWORD);

typedef struct {
    int32_t dwProtocol;
    int32_t cbPciLength;
} IO_REQUEST32;

static void *lib(void)
{
    static void *handle;
    if (handle == NULL)
        handle = dlopen("libpcsclite.so.1", RTLD_NOW | RTLD_LOCAL);
    return handle;
}

#define REAL(type, name) ((type)dlsym(lib(), #name))

int32_t SCardEstablishContext(uint32_t scope, int32_t reserved1, int32_t reserved2, int32_t *pcscContext)
{
    SCARDCONTEXT context = 0;
    LONG rv;
    (void)reserved1;
    (void)reserved2;
    if (lib() == NULL)
        return (int32_t)SCARD_E_NO_SERVICE;
    rv = REAL(establish_fn, SCardEstablishContext)(scope, NULL, NULL, &context);
    *pcscContext = (int32_t)context;
    return (int32_t)rv;
}

int32_t SCardReleaseContext(int32_t hContext)
{
    return (int32_t)REAL(release_fn, SCardReleaseContext)((SCARDCONTEXT)(uint32_t)hContext);
}

int32_t SCardListReaders(int32_t hContext, const char *mszGroups, char *mszReaders, int32_t *pcchReaders)
{
    DWORD length = (DWORD)(uint32_t)*pcchReaders;
    LONG rv = REAL(list_fn, SCardListReaders)((SCARDCONTEXT)(uint32_t)hContext, mszGroups, mszReaders, &length);
    *pcchReaders = (int32_t)length;
    return (int32_t)rv;
}

int32_t SCardConnect(int32_t hContext, const char *szReader, int32_t dwShareMode, int32_t dwPreferredProtocols,
                     int32_t *phCard, int32_t *pdwActiveProtocol)
{
    SCARDHANDLE card = 0;
    DWORD protocol = 0;
    LONG rv = REAL(connect_fn, SCardConnect)((SCARDCONTEXT)(uint32_t)hContext, szReader, (DWORD)dwShareMode,
                                 (DWORD)dwPreferredProtocols, &card, &protocol);
    if (rv == SCARD_S_SUCCESS) {
        *phCard = (int32_t)card;
        *pdwActiveProtocol = (int32_t)protocol;
    }
    return (int32_t)rv;
}

int32_t SCardDisconnect(int32_t hCard, int32_t dwDisposition)
{
    return (int32_t)REAL(disconnect_fn, SCardDisconnect)((SCARDHANDLE)(uint32_t)hCard, (DWORD)dwDisposition);
}

int32_t SCardTransmit(int32_t hCard, IO_REQUEST32 *pioSendPci, const unsigned char *pbSendBuffer, int32_t cbSendLength,
                      IO_REQUEST32 *pioRecvPci, unsigned char *pbRecvBuffer, int32_t *pcbRecvLength)
{
    SCARD_IO_REQUEST send = { (DWORD)pioSendPci->dwProtocol, sizeof(SCARD_IO_REQUEST) };
    SCARD_IO_REQUEST recv = { pioRecvPci != NULL ? (DWORD)pioRecvPci->dwProtocol : 0, sizeof(SCARD_IO_REQUEST) };
    DWORD length = (DWORD)(uint32_t)*pcbRecvLength;
    LONG rv = REAL(transmit_fn, SCardTransmit)((SCARDHANDLE)(uint32_t)hCard, &send, pbSendBuffer, (DWORD)cbSendLength,
                                  pioRecvPci != NULL ? &recv : NULL, pbRecvBuffer, &length);
    if (pioRecvPci != NULL)
        pioRecvPci->dwProtocol = (int32_t)recv.dwProtocol;
    *pcbRecvLength = (int32_t)length;
    return (int32_t)rv;
}

int32_t SCardGetAttrib(int32_t hCard, uint32_t dwAttrId, unsigned char *pbAttr, int32_t *pcbAttrLen)
{
    DWORD length = (DWORD)(uint32_t)*pcbAttrLen;
    LONG rv = REAL(getattrib_fn, SCardGetAttrib)((SCARDHANDLE)(uint32_t)hCard, dwAttrId, pbAttr, &length);
    if (rv != SCARD_S_SUCCESS && dwAttrId == SCARD_ATTR_ATR_STRING) {
        unsigned char atr[MAX_ATR_SIZE];
        DWORD atrLength = sizeof(atr), state, protocol, readerLength = 0;
        rv = REAL(status_fn, SCardStatus)((SCARDHANDLE)(uint32_t)hCard, NULL, &readerLength, &state, &protocol, atr, &atrLength);
        if (rv == SCARD_S_SUCCESS) {
            if (atrLength > (DWORD)(uint32_t)*pcbAttrLen)
                rv = SCARD_E_INSUFFICIENT_BUFFER;
            else
                memcpy(pbAttr, atr, atrLength);
            length = atrLength;
        }
    }
    if (rv == SCARD_S_SUCCESS || rv == SCARD_E_INSUFFICIENT_BUFFER)
        *pcbAttrLen = (int32_t)length;
    return (int32_t)rv;
}
