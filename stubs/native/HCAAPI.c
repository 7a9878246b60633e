/* Stand-in for the HCA card reader API on a PC/SC reader (HCAAPI.dll): it reads the one HCA card
 * of hcacard.h. Every call fails with 0xE0 (no token present) when there is no card. The card
 * information is a byte of card type, then the issue, begin and end dates of 7 characters each. */
#include <stdint.h>
#include "hcacard.h"

#define NO_CARD 0xE0
static struct hca_card card;

uint32_t InitModule(const char *module, void *args, uint32_t *handle)
{
    if (!hca_load(&card))
        return NO_CARD;
    *handle = 1;
    return 0;
}

uint32_t CloseModule(uint32_t handle)
{
    return 0;
}

uint32_t GetHCACardVersion(uint32_t handle, int16_t *version)
{
    if (!hca_load(&card))
        return NO_CARD;
    *version = (int16_t)card.version;
    return 0;
}

uint32_t GetHCACardType(uint32_t handle, int16_t *type)
{
    if (!hca_load(&card))
        return NO_CARD;
    *type = (int16_t)card.type;
    return 0;
}

uint32_t GetHCAKeyLength(uint32_t handle, int16_t *length)
{
    if (!hca_load(&card))
        return NO_CARD;
    *length = (int16_t)card.keylength;
    return 0;
}

uint32_t GetHCABasicData(uint32_t handle, unsigned char *data, uint32_t *length)
{
    if (!hca_load(&card))
        return NO_CARD;
    *length = hca_copy(data, *length, card.basic, card.basic_len);
    return 0;
}

uint32_t GetHCACardSN(uint32_t handle, unsigned char *serial, int32_t *length)
{
    if (!hca_load(&card))
        return NO_CARD;
    *length = hca_copy(serial, *length, card.serial, strlen(card.serial));
    return 0;
}

uint32_t GetHCACardInfo(uint32_t handle, unsigned char *info, int32_t *length)
{
    if (!hca_load(&card) || *length < 1)
        return NO_CARD;
    info[0] = (unsigned char)card.type;
    *length = 1 + hca_copy(info + 1, *length - 1, card.dates, 21);
    return 0;
}
