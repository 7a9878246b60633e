/* Stand-in for the HCA card reader library on an RS232 reader (CsHis.dll): it reads the one HCA
 * card of hcacard.h once the port is open. Opening a port fails (-1) when there is no card. The
 * functions answer BrameroHCAHelper's IDs: the type, version and key size as the return value,
 * the data into the output buffer, P2 bytes at most; the card information is the issue, begin
 * and end dates of 7 characters each. */
#include "hcacard.h"

static struct hca_card card;
static int port_open;

int csOpenCom(int port)
{
    port_open = hca_load(&card);
    return port_open ? 0 : -1;
}

int csCloseCom(void)
{
    if (!port_open)
        return -1;
    port_open = 0;
    return 0;
}

int HCA_GNFuncCall(int function, unsigned char *in, unsigned char *out, int p1, int p2, int p3, int p4, int p5)
{
    if (!port_open)
        return -1;
    switch (function) {
    case 10101: /* basic data */
        hca_copy(out, p2, card.basic, card.basic_len);
        return 0;
    case 10102: /* card information: the dates */
        hca_copy(out, p2, card.dates, 21);
        return 0;
    case 10103: /* card type */
        return card.type;
    case 10104: /* serial number */
        hca_copy(out, p2, card.serial, strlen(card.serial));
        return 0;
    case 10216: /* finalize */
        return 0;
    case 10217: /* card version */
        return card.version;
    case 10219: /* key size */
        return card.keylength;
    default:
        return -1;
    }
}
