/* Stand-in for the PC/SC API (WinScard.dll / winscard.dll) and its readers: the readers and
 * their cards are read anew on each call from the text file named by LORLEMEX_READERS, one line
 * a reader: "name|ATR in hex|card data", the ATR left empty for a reader without a card. The
 * card answers a SELECT with 90 00 and any other command with its data and 90 00, or, holding no
 * data, with 6A 88.
 * Windows layouts: 32-bit DWORD and LONG, pointer-sized handles, the 8-byte SCARD_IO_REQUEST. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint32_t DWORD;
typedef int32_t LONG;
typedef intptr_t SCARDHANDLE;
typedef struct { DWORD dwProtocol; DWORD cbPciLength; } SCARD_IO_REQUEST;

#define SCARD_S_SUCCESS 0
#define SCARD_E_INVALID_HANDLE ((LONG)0x80100003)
#define SCARD_E_INSUFFICIENT_BUFFER ((LONG)0x80100008)
#define SCARD_E_UNKNOWN_READER ((LONG)0x80100009)
#define SCARD_E_NO_SMARTCARD ((LONG)0x8010000C)
#define SCARD_E_NO_READERS_AVAILABLE ((LONG)0x8010002E)
#define SCARD_W_REMOVED_CARD ((LONG)0x80100069)
#define SCARD_PRESENT 2
#define SCARD_PROTOCOL_T1 2
#define MAX_READERS 16

struct reader {
    char name[256];
    unsigned char atr[64];
    int atr_len;
    unsigned char data[4096];
    int data_len;
};

static struct reader readers[MAX_READERS];

static int load_readers(void)
{
    const char *path = getenv("LORLEMEX_READERS");
    FILE *file = path ? fopen(path, "rb") : NULL;
    char line[8192];
    int count = 0;
    if (!file)
        return 0;
    while (count < MAX_READERS && fgets(line, sizeof line, file)) {
        struct reader *r = &readers[count];
        char *atr = strchr(line, '|'), *data;
        size_t len = strcspn(line, "\r\n");
        line[len] = 0;
        if (!atr)
            continue;
        *atr++ = 0;
        data = strchr(atr, '|');
        if (data)
            *data++ = 0;
        snprintf(r->name, sizeof r->name, "%s", line);
        for (r->atr_len = 0; atr[2 * r->atr_len] && atr[2 * r->atr_len + 1] && r->atr_len < (int)sizeof r->atr; r->atr_len++)
            sscanf(atr + 2 * r->atr_len, "%2hhx", &r->atr[r->atr_len]);
        r->data_len = data ? (int)strlen(data) : 0;
        if (r->data_len > (int)sizeof r->data)
            r->data_len = sizeof r->data;
        memcpy(r->data, data ? data : "", r->data_len);
        count++;
    }
    fclose(file);
    return count;
}

/* The card of a handle (reader index + 1) if it is still in its reader. */
static struct reader *card_of(SCARDHANDLE card)
{
    int count = load_readers();
    if (card < 1 || card > count)
        return NULL;
    return readers[card - 1].atr_len ? &readers[card - 1] : NULL;
}

LONG SCardEstablishContext(DWORD scope, const void *reserved1, const void *reserved2, SCARDHANDLE *context)
{
    *context = 1;
    return SCARD_S_SUCCESS;
}

LONG SCardReleaseContext(SCARDHANDLE context)
{
    return SCARD_S_SUCCESS;
}

LONG SCardListReadersA(SCARDHANDLE context, const char *groups, char *names, DWORD *length)
{
    int count = load_readers(), i;
    DWORD needed = 1, at = 0;
    if (count == 0)
        return SCARD_E_NO_READERS_AVAILABLE;
    for (i = 0; i < count; i++)
        needed += strlen(readers[i].name) + 1;
    if (names == NULL) {
        *length = needed;
        return SCARD_S_SUCCESS;
    }
    if (*length < needed)
        return SCARD_E_INSUFFICIENT_BUFFER;
    for (i = 0; i < count; i++) {
        strcpy(names + at, readers[i].name);
        at += strlen(readers[i].name) + 1;
    }
    names[at] = 0;
    *length = needed;
    return SCARD_S_SUCCESS;
}

LONG SCardConnectA(SCARDHANDLE context, const char *name, DWORD share, DWORD protocols, SCARDHANDLE *card, DWORD *active)
{
    int count = load_readers(), i;
    for (i = 0; i < count; i++) {
        if (strcmp(readers[i].name, name) == 0) {
            if (readers[i].atr_len == 0)
                return SCARD_E_NO_SMARTCARD;
            *card = i + 1;
            *active = SCARD_PROTOCOL_T1;
            return SCARD_S_SUCCESS;
        }
    }
    return SCARD_E_UNKNOWN_READER;
}

LONG SCardConnect(SCARDHANDLE context, const char *name, DWORD share, DWORD protocols, SCARDHANDLE *card, DWORD *active)
{
    return SCardConnectA(context, name, share, protocols, card, active);
}

LONG SCardDisconnect(SCARDHANDLE card, DWORD disposition)
{
    return SCARD_S_SUCCESS;
}

LONG SCardStatusA(SCARDHANDLE card, char *name, DWORD *name_length, DWORD *state, DWORD *protocol, unsigned char *atr, DWORD *atr_length)
{
    struct reader *r = card_of(card);
    if (!r)
        return card < 1 ? SCARD_E_INVALID_HANDLE : SCARD_W_REMOVED_CARD;
    if (*atr_length < (DWORD)r->atr_len)
        return SCARD_E_INSUFFICIENT_BUFFER;
    memcpy(atr, r->atr, r->atr_len);
    *atr_length = r->atr_len;
    if (state)
        *state = SCARD_PRESENT;
    if (protocol)
        *protocol = SCARD_PROTOCOL_T1;
    if (name_length)
        *name_length = 0;
    return SCARD_S_SUCCESS;
}

LONG SCardTransmit(SCARDHANDLE card, const SCARD_IO_REQUEST *send_pci, const unsigned char *send, DWORD send_length,
                   SCARD_IO_REQUEST *recv_pci, unsigned char *recv, DWORD *recv_length)
{
    struct reader *r = card_of(card);
    DWORD n = 0;
    if (!r)
        return card < 1 ? SCARD_E_INVALID_HANDLE : SCARD_W_REMOVED_CARD;
    if (*recv_length < 2)
        return SCARD_E_INSUFFICIENT_BUFFER;
    int select = send_length >= 2 && send[1] == 0xA4;
    if (!select) {
        n = (DWORD)r->data_len < *recv_length - 2 ? (DWORD)r->data_len : *recv_length - 2;
        memcpy(recv, r->data, n);
    }
    recv[n] = select || r->data_len ? 0x90 : 0x6A;
    recv[n + 1] = select || r->data_len ? 0x00 : 0x88;
    *recv_length = n + 2;
    return SCARD_S_SUCCESS;
}
