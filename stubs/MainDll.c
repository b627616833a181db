/*
 * Plain stand-in for the card encoder's native library MainDll.dll, for machines without the
 * encoder. It exports only the four functions LockDll calls. The card lying on the encoder is
 * the file card.txt in the working directory: no file means no card, an empty file a blank card.
 * The build compiles it beside the example and the tests as MainDll.dll.so.
 */
#include <stdio.h>
#include <stdint.h>
#include <string.h>

#define CARD_FILE "card.txt"
#define FIELD_SIZE 256

typedef struct
{
    int64_t cardno;
    char room[FIELD_SIZE], gate[FIELD_SIZE], stime[FIELD_SIZE], lift[FIELD_SIZE];
} Card;

/* Reads the card on the encoder. Returns 0 when a card with data lies there. */
static int load_card(Card *card)
{
    char *fields[] = { card->room, card->gate, card->stime, card->lift };
    FILE *file = fopen(CARD_FILE, "r");
    int i, result = 0;
    if (file == NULL) return 1;
    if (fscanf(file, "%lld\n", (long long *)&card->cardno) != 1) result = 1;
    for (i = 0; i < 4 && result == 0; i++)
    {
        if (fgets(fields[i], FIELD_SIZE, file) == NULL) result = 1;
        else fields[i][strcspn(fields[i], "\r\n")] = '\0';
    }
    fclose(file);
    return result;
}

int Init(int software, const char *server, const char *username, int port, int Encoder, int TMEncoder)
{
    return server != NULL && server[0] != '\0' ? 0 : 1;
}

int NewKey(const char *ROOMNO, const char *GATE, const char *STIME, const char *GUESTNAME,
           const char *GUESTID, int OVERFLAG, int OPENFLAG, int *CARDNO, int Breakfast,
           const char *str1, const char *str2, const char *LIFT, int fingerflag)
{
    Card old;
    FILE *file;
    int64_t cardno;
    if (ROOMNO[0] == '\0') return 1;
    cardno = load_card(&old) == 0 ? old.cardno + 1 : 1;
    file = fopen(CARD_FILE, "w");
    if (file == NULL) return 2;
    fprintf(file, "%lld\n%s\n%s\n%s\n%s\n", (long long)cardno, ROOMNO, GATE, STIME, LIFT);
    fclose(file);
    *CARDNO = (int)cardno;
    return 0;
}

int ReadCard(char *room, char *gate, char *stime, char *guestname, char *guestid, char *track1,
             char *track2, char *lift, int64_t *cardno, int *st, int *openflag, int *Breakfast)
{
    Card card;
    if (load_card(&card) != 0) return 1;
    /* Every text field is copied whole, as the device does: it knows no buffer sizes. */
    strcpy(room, card.room);
    strcpy(gate, card.gate);
    strcpy(stime, card.stime);
    strcpy(lift, card.lift);
    strcpy(guestname, "");
    strcpy(guestid, "");
    strcpy(track1, "");
    strcpy(track2, "");
    *cardno = card.cardno;
    return 0;
}

int EraseCard(int64_t cardno, const char *track1, const char *track2, int *fpindex)
{
    Card card;
    FILE *file;
    if (load_card(&card) != 0 || card.cardno != cardno) return 1;
    file = fopen(CARD_FILE, "w");
    if (file == NULL) return 2;
    fclose(file);
    return 0;
}
