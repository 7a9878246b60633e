/* The one HCA card of the HCA reader stand-ins (HCAAPI.c, CsHis.c), read from the text file named
 * by LORLEMEX_HCA_CARD, a line a field:
 *   version=1|2   type=0 (hospital)|1 (person)   keylength=128|256 (bytes)
 *   serial=...    issue=YYYMMDD   begin=YYYMMDD   end=YYYMMDD
 *   basic=hex of the basic data, laid out as BrameroHCAHelper reads it (Big5 for the names,
 *         address and owner)
 * Without the file there is no card. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

struct hca_card {
    int version, type, keylength;
    char serial[32], dates[22];
    unsigned char basic[1024];
    int basic_len;
};

static int hca_load(struct hca_card *card)
{
    const char *path = getenv("LORLEMEX_HCA_CARD");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[4096], issue[8] = "", begin[8] = "", end[8] = "";
    if (!file)
        return 0;
    memset(card, 0, sizeof *card);
    while (fgets(line, sizeof line, file)) {
        char *value = strchr(line, '=');
        if (!value)
            continue;
        *value++ = 0;
        value[strcspn(value, "\r\n")] = 0;
        if (!strcmp(line, "version")) card->version = atoi(value);
        else if (!strcmp(line, "type")) card->type = atoi(value);
        else if (!strcmp(line, "keylength")) card->keylength = atoi(value);
        else if (!strcmp(line, "serial")) snprintf(card->serial, sizeof card->serial, "%s", value);
        else if (!strcmp(line, "issue")) snprintf(issue, sizeof issue, "%s", value);
        else if (!strcmp(line, "begin")) snprintf(begin, sizeof begin, "%s", value);
        else if (!strcmp(line, "end")) snprintf(end, sizeof end, "%s", value);
        else if (!strcmp(line, "basic"))
            for (card->basic_len = 0; value[2 * card->basic_len] && card->basic_len < (int)sizeof card->basic; card->basic_len++)
                sscanf(value + 2 * card->basic_len, "%2hhx", &card->basic[card->basic_len]);
    }
    fclose(file);
    snprintf(card->dates, sizeof card->dates, "%-7.7s%-7.7s%-7.7s", issue, begin, end);
    return 1;
}

/* Copies up to capacity bytes of the data; returns how many. */
static int hca_copy(unsigned char *out, int capacity, const void *data, int length)
{
    int n = length < capacity ? length : capacity;
    memcpy(out, data, n);
    return n;
}
