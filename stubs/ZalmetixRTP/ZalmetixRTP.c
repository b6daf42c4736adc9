/*
 * Stand-in for the Zalmetix RTP terminal driver (ZalmetixRTP.dll), which belongs to the device
 * and is not available here. It simulates one terminal so that RTPDevice and the PaymentEngine run.
 * Structs mirror ElvoDex.ZalmetixRTPNative; return values are RTPStatusC.RTPStatus codes.
 * The card on the antenna is read from the file named by ZALMETIX_RTP_CARD, else ./rtp-card.txt:
 * "UIDHEX TOKENHEX EXTRAHEX" is a card, "CANCEL" is the customer pressing cancel, nothing is no card.
 * What the terminal shows (displays, LEDs, buzzer) is printed on standard output.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

enum {
    RTP_SUCCESS = 0, RTP_ERROR = 1, RTP_MSG_ERR_LEN = 14, RTP_MSG_ERR_TIM = 18, RTP_MSG_ERR_INV_STATE = 19,
    RTP_MSG_ERR_INV_CARD = 21, RTP_MSG_ERR_CANCELED = 22, RTP_MSG_ERR_INVALIDAMOUNT = 23,
    RTP_MSG_ERR_NOSAM = 25, RTP_MSG_ERR_NOTAG = 27
};

typedef struct RTPUsbDescNative {
    char manufacturer[64];
    char productName[64];
    char serialNumber[64];
    char canonicalId[64];
    struct RTPUsbDescNative *next;
} RTPUsbDescNative;

typedef struct {
    int UIDLen;
    unsigned char UID[10];
    int tokenLength;
    unsigned char token[16];
    int tokenVersion;
    int extraLen;
    unsigned char extraInfo[32];
} RTPTokenInfo;

typedef struct {
    unsigned char SENS_RES_MSB, SENS_RES_LSB, SEL_RES, NFCIDLength;
    unsigned char NFCID1[12];
    unsigned char ATSLength;
    unsigned char ATS[255];
} RTPInfoTypeA;

typedef struct {
    unsigned char ATQB[12];
    unsigned char ATTRIBLength;
    unsigned char ATTRIB[256];
} RTPInfoTypeB;

typedef struct { unsigned int frequency, duration; } RTPBuzzerPattern;
typedef struct { unsigned int pattern, duration; } RTPLedPattern;

typedef struct {
    int open, tokenPending, scanPending, paymentPending, samPowered;
    unsigned int paymentCents;
    char settings[4096];
} Terminal;

typedef struct { int status; RTPTokenInfo info; } Card;

static const char *CANONICAL = "usb:zalmetix-rtp-0001";
static Terminal terminal;
static RTPUsbDescNative usbList = { "Zalmetix", "RTP terminal stand-in", "RTP0001", "usb:zalmetix-rtp-0001", NULL };

static void show(const char *fmt, const char *text)
{
    char line[1024];
    size_t i;
    snprintf(line, sizeof line, "%s", text ? text : "");
    for (i = 0; line[i]; i++)
        if (line[i] == '\n') line[i] = '|';
    printf(fmt, line);
    fflush(stdout);
}

static int parseHex(const char *hex, unsigned char *out, int max)
{
    int n = 0;
    size_t len = strlen(hex);
    if (len % 2 != 0 || (int)(len / 2) > max) return -1;
    for (; *hex; hex += 2) {
        unsigned int b;
        if (!isxdigit((unsigned char)hex[0]) || !isxdigit((unsigned char)hex[1]) || sscanf(hex, "%2x", &b) != 1) return -1;
        out[n++] = (unsigned char)b;
    }
    return n;
}

/* reads the card on the antenna: RTP_SUCCESS with its data, RTP_MSG_ERR_TIM, _CANCELED or _INV_CARD */
static Card readCard(void)
{
    Card card;
    char line[512], uid[64], token[64], extra[128];
    const char *path = getenv("ZALMETIX_RTP_CARD");
    FILE *f = fopen(path && *path ? path : "rtp-card.txt", "r");
    memset(&card, 0, sizeof card);
    card.status = RTP_MSG_ERR_TIM;
    if (!f) return card;
    if (fgets(line, sizeof line, f)) {
        int fields = sscanf(line, "%63s %63s %127s", uid, token, extra);
        if (fields >= 1 && strcmp(uid, "CANCEL") == 0) card.status = RTP_MSG_ERR_CANCELED;
        else if (fields == 3) {
            card.info.UIDLen = parseHex(uid, card.info.UID, sizeof card.info.UID);
            card.info.tokenLength = parseHex(token, card.info.token, sizeof card.info.token);
            card.info.extraLen = parseHex(extra, card.info.extraInfo, sizeof card.info.extraInfo);
            card.info.tokenVersion = 1;
            card.status = card.info.UIDLen > 0 && card.info.tokenLength > 0 && card.info.extraLen >= 0 ? RTP_SUCCESS : RTP_MSG_ERR_INV_CARD;
        }
        else if (fields > 0) card.status = RTP_MSG_ERR_INV_CARD;
    }
    fclose(f);
    return card;
}

static int valid(void *handle) { return handle == &terminal && terminal.open; }

static void *openTerminal(void)
{
    terminal.open = 1;
    return &terminal;
}

void *RTPlistUSB(void) { return &usbList; }

void *RTPopenUSB(const char *canonical)
{
    return canonical && strcmp(canonical, CANONICAL) == 0 ? openTerminal() : NULL;
}

void *RTPopenTCPIP(const char *hostname, unsigned short port)
{
    return hostname && *hostname && port > 0 ? openTerminal() : NULL;
}

void *RTPopenSerial(const char *portname, int baudrate)
{
    return portname && *portname && baudrate > 0 ? openTerminal() : NULL;
}

int RTPclose(void *handle)
{
    if (!valid(handle)) return RTP_ERROR;
    memset(&terminal, 0, sizeof terminal);
    return RTP_SUCCESS;
}

int RTPecho(void *handle, const unsigned char *input, int inputLen, unsigned char *output, int *outputLen)
{
    if (!valid(handle)) return RTP_ERROR;
    *outputLen = (int)strnlen((const char *)input, (size_t)inputLen);
    memcpy(output, input, (size_t)*outputLen);
    return RTP_SUCCESS;
}

int RTPscanCard(void *handle, int cardType, unsigned char antenna, int timeout)
{
    if (!valid(handle)) return RTP_ERROR;
    terminal.scanPending = 1;
    return RTP_SUCCESS;
}

int RTPwaitForCardResponse(void *handle, int *type, int timeout)
{
    Card card;
    if (!valid(handle)) return RTP_ERROR;
    if (!terminal.scanPending) return RTP_MSG_ERR_INV_STATE;
    terminal.scanPending = 0;
    card = readCard();
    *type = card.status == RTP_SUCCESS ? 2 /* MIFARE */ : 0;
    return card.status;
}

int RTPcancelCardScan(void *handle)
{
    if (!valid(handle)) return RTP_ERROR;
    terminal.scanPending = 0;
    return RTP_SUCCESS;
}

static int answerAPDU(const unsigned char *send, int sendLen, unsigned char *recv, int *recvLen)
{
    if (sendLen + 2 > *recvLen) return RTP_MSG_ERR_LEN;
    memcpy(recv, send, (size_t)sendLen);
    recv[sendLen] = 0x90;
    recv[sendLen + 1] = 0x00;
    *recvLen = sendLen + 2;
    return RTP_SUCCESS;
}

int RTPexchangePICCAPDU(void *handle, const unsigned char *send, int sendLen, unsigned char *recv, int *recvLen)
{
    if (!valid(handle)) return RTP_ERROR;
    if (readCard().status != RTP_SUCCESS) {
        *recvLen = 0;
        return RTP_MSG_ERR_NOTAG;
    }
    return answerAPDU(send, sendLen, recv, recvLen);
}

int RTPexchangeSAMAPDU(void *handle, int samSlot, const unsigned char *send, int sendLen, unsigned char *recv, int *recvLen)
{
    if (!valid(handle)) return RTP_ERROR;
    if (!terminal.samPowered) return RTP_MSG_ERR_NOSAM;
    return answerAPDU(send, sendLen, recv, recvLen);
}

int RTPpowerOnSAM(void *handle, int samSlot, int samVoltage, unsigned char *atr, int *atrLen)
{
    static const unsigned char ATR[] = { 0x3B, 0x8F, 0x80, 0x01, 0x80, 0x4F, 0x0C, 0xA0, 0x00 };
    if (!valid(handle)) return RTP_ERROR;
    if (*atrLen < (int)sizeof ATR) return RTP_MSG_ERR_LEN;
    memcpy(atr, ATR, sizeof ATR);
    *atrLen = sizeof ATR;
    terminal.samPowered = 1;
    return RTP_SUCCESS;
}

int RTPpowerOffSAM(void *handle, int samSlot)
{
    if (!valid(handle)) return RTP_ERROR;
    terminal.samPowered = 0;
    return RTP_SUCCESS;
}

int RTPgetCardInfoTypeA(void *handle, RTPInfoTypeA *info, int maxLen)
{
    Card card = readCard();
    if (!valid(handle)) return RTP_ERROR;
    if (card.status != RTP_SUCCESS) return RTP_MSG_ERR_NOTAG;
    memset(info, 0, sizeof *info);
    info->SENS_RES_LSB = 0x04;
    info->SEL_RES = 0x08;
    info->NFCIDLength = (unsigned char)card.info.UIDLen;
    memcpy(info->NFCID1, card.info.UID, (size_t)card.info.UIDLen);
    return RTP_SUCCESS;
}

int RTPgetCardInfoTypeB(void *handle, RTPInfoTypeB *info, int maxLen)
{
    Card card = readCard();
    if (!valid(handle)) return RTP_ERROR;
    if (card.status != RTP_SUCCESS) return RTP_MSG_ERR_NOTAG;
    memset(info, 0, sizeof *info);
    info->ATQB[0] = 0x50;
    memcpy(info->ATQB + 1, card.info.UID, card.info.UIDLen < 4 ? (size_t)card.info.UIDLen : 4);
    info->ATTRIBLength = 1;
    return RTP_SUCCESS;
}

int RTPgetToken(void *handle, int aid, int timeout)
{
    if (!valid(handle)) return RTP_ERROR;
    terminal.tokenPending = 1;
    return RTP_SUCCESS;
}

int RTPwaitForTokenResponse(void *handle, RTPTokenInfo *tokenInfo, int timeout)
{
    Card card;
    if (!valid(handle)) return RTP_ERROR;
    if (!terminal.tokenPending) return RTP_MSG_ERR_INV_STATE;
    terminal.tokenPending = 0;
    card = readCard();
    if (card.status == RTP_SUCCESS) *tokenInfo = card.info;
    return card.status;
}

int RTPdoPayment(void *handle, int aid, const char *userRef, unsigned int cents, int timeout)
{
    if (!valid(handle)) return RTP_ERROR;
    if (cents == 0) return RTP_MSG_ERR_INVALIDAMOUNT;
    terminal.paymentPending = 1;
    terminal.paymentCents = cents;
    show("[RTP] standalone payment started: %s\n", userRef);
    return RTP_SUCCESS;
}

int RTPwaitForPaymentResponse(void *handle, int timeout)
{
    Card card;
    if (!valid(handle)) return RTP_ERROR;
    if (!terminal.paymentPending) return RTP_MSG_ERR_INV_STATE;
    terminal.paymentPending = 0;
    card = readCard();
    if (card.status == RTP_SUCCESS) printf("[RTP] standalone payment of %u cents paid\n", terminal.paymentCents);
    fflush(stdout);
    return card.status;
}

int RTPresetPayment(void *handle, int aid)
{
    if (!valid(handle)) return RTP_ERROR;
    terminal.tokenPending = terminal.paymentPending = terminal.scanPending = 0;
    return RTP_SUCCESS;
}

int RTPsetMessage(void *handle, int lcd, const char *msg)
{
    if (!valid(handle)) return RTP_ERROR;
    show(lcd == 0 ? "[RTP] customer display: %s\n" : "[RTP] retailer display: %s\n", msg);
    return RTP_SUCCESS;
}

int RTPclrDisplay(void *handle, int lcd)
{
    if (!valid(handle)) return RTP_ERROR;
    show(lcd == 0 ? "[RTP] customer display cleared%s\n" : "[RTP] retailer display cleared%s\n", "");
    return RTP_SUCCESS;
}

int RTPsetBuzzer(void *handle, const RTPBuzzerPattern *pattern, int patternLen)
{
    int i;
    if (!valid(handle)) return RTP_ERROR;
    printf("[RTP] buzzer:");
    for (i = 0; i < patternLen; i++) printf(" %uHz/%ums", pattern[i].frequency, pattern[i].duration);
    printf("\n");
    fflush(stdout);
    return RTP_SUCCESS;
}

int RTPsetLed(void *handle, const RTPLedPattern *pattern, int patternLen)
{
    int i;
    if (!valid(handle)) return RTP_ERROR;
    printf("[RTP] LEDs:");
    for (i = 0; i < patternLen; i++) printf(" 0x%02X/%ums", pattern[i].pattern, pattern[i].duration);
    printf("\n");
    fflush(stdout);
    return RTP_SUCCESS;
}

static int copyText(const char *text, char *out, int maxLen)
{
    if ((int)strlen(text) >= maxLen) return RTP_MSG_ERR_LEN;
    strcpy(out, text);
    return RTP_SUCCESS;
}

int RTPgetSettings(void *handle, int aid, char *settingsXML, int maxLen)
{
    if (!valid(handle)) return RTP_ERROR;
    return copyText(terminal.settings[0] ? terminal.settings : "<settings/>", settingsXML, maxLen);
}

int RTPsetSettings(void *handle, const char *settingsXML)
{
    if (!valid(handle)) return RTP_ERROR;
    return copyText(settingsXML, terminal.settings, sizeof terminal.settings);
}

int RTPgetVersion(void *handle, char *versionXML, int maxLen)
{
    if (!valid(handle)) return RTP_ERROR;
    return copyText("<version><name>ZalmetixRTP terminal stand-in</name><api>1.0</api></version>", versionXML, maxLen);
}

int RTPrestart(void *handle, int noConfirm, int tmsAfterRestart)
{
    if (!valid(handle)) return RTP_ERROR;
    show("[RTP] restarting%s\n", "");
    terminal.open = 0;
    return RTP_SUCCESS;
}

void RTPsetDebugLevel(int level) { }
