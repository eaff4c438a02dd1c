/*
 * DDS stand-in: a plain stand-in of the DECT system controller (DDS) and its radios (DAPs), which
 * command other machines and are not rebuilt here. It answers the web app's requests over UDP in
 * the layout of stubs/ipdcmip/dectmsg.h, from radios and subscriptions read from a settings file
 * (sample and its layout: dds.conf beside this file) and the state the requests change since. Replies go to the
 * sender's address and port. Requests to the radios' multicast target arrive on a second port,
 * where each operational radio answers for itself. SaveVisibility writes visadm.txt into the data
 * folder.
 *
 *   dds-standin SETTINGS [DATADIR]
 */
#include <arpa/inet.h>
#include <errno.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include "../ipdcmip/dectmsg.h"

#define MAX_RPN 1024
#define MAX_SUBSCRIPTIONS 512
#define MAX_CHANNELS 12              /* slot pairs of a DECT frame */
#define RESULT_CMIS_ERROR 1          /* SET_RESULT failure */
#define RUNNING_MODE 50              /* parameter id; bit 0x20 allows importing RPNs */

enum radio_state { RADIO_NONE, RADIO_UP, RADIO_DOWN, RADIO_NEW };   /* NEW: running, not yet administered */
static const char *const state_names[] = { "", "up", "down", "new" };

struct radio {
    uint8_t state, ip[4], mac[6], channels, rssi, busy;   /* busy: channels its calls use half of the time */
    char package[9];
    uint16_t lock;               /* RPN it synchronises on; its own RPN for a root */
    time_t started;
    uint32_t reboots;
};

struct subscription {
    int used, rpn;               /* rpn: home radio of a subscribed handset, -1 none */
    uint8_t dnr_len, dnr[15], status, ac_len, ac[8], uak[16], uak_nr, dck[8], dck_nr, dck_status, pp_type, park[4];
    IpuiType ipui;
    uint32_t model, sw_version;
    char name[23];
};

static struct radio radios[MAX_RPN];
static struct subscription subs[MAX_SUBSCRIPTIONS];   /* index = object id */
static ParamDevList params;                          /* system data, with PARI and SARI */
static char datadir[4096] = ".";
static int dds_port, dap_port;
static time_t dds_started;
static uint32_t requests_handled;

struct peer { int sock; struct sockaddr_in addr; const struct dm_request *rq; };

/* ---------------------------------------------------------------- settings */

static int hex_bytes(const char *text, uint8_t *out, size_t max)
{
    size_t n = 0;
    unsigned byte;
    while (n < max && sscanf(text + 2 * n, "%2x", &byte) == 1) out[n++] = (uint8_t)byte;
    return (int)n;
}

static uint8_t number_digits(const char *text, uint8_t *digits)
{
    uint8_t n = 0;
    for (; text[n] && n < 15; n++)
        digits[n] = text[n] == '*' ? 10 : text[n] == '#' ? 11 : (uint8_t)(text[n] - '0');
    return n;
}

static struct subscription *free_slot(void)
{
    for (int i = 0; i < MAX_SUBSCRIPTIONS; i++)
        if (!subs[i].used) {
            memset(&subs[i], 0, sizeof subs[i]);
            subs[i].used = 1;
            subs[i].rpn = -1;
            return &subs[i];
        }
    return NULL;
}

static void load_settings(const char *path)
{
    char line[512], key[32], a[64], b[64], c[64], e[16], f[16];
    unsigned rpn, channels, lock, rssi, busy, status, pp_type, model, sw, id, value;
    int name_at, lineno = 0;
    FILE *file = fopen(path, "r");

    if (!file) { perror(path); exit(1); }
    while (fgets(line, sizeof line, file)) {
        lineno++;
        line[strcspn(line, "\r\n")] = 0;
        if (sscanf(line, "%31s", key) != 1 || key[0] == '#') continue;
        if (!strcmp(key, "ddsport") && sscanf(line, "%*s %d", &dds_port) == 1) continue;
        if (!strcmp(key, "dapport") && sscanf(line, "%*s %d", &dap_port) == 1) continue;
        if (!strcmp(key, "datadir") && sscanf(line, "%*s %4095s", datadir) == 1) continue;
        if (!strcmp(key, "pari") && sscanf(line, "%*s %x", &params.pari) == 1) continue;
        if (!strcmp(key, "sari") && sscanf(line, "%*s %x", &params.sari) == 1) continue;
        if (!strcmp(key, "param") && sscanf(line, "%*s %u %u", &id, &value) == 2 && params.length < 57) {
            params.index[params.length] = (uint8_t)id;
            params.val[params.length++] = (uint8_t)value;
            continue;
        }
        busy = 0;
        if (!strcmp(key, "radio") &&
            sscanf(line, "%*s %x %63s %63s %8s %u %15s %x %u %u", &rpn, a, b, c, &channels, e, &lock, &rssi, &busy) >= 8 &&
            rpn < MAX_RPN && lock < MAX_RPN && busy <= channels) {
            struct radio *r = &radios[rpn];
            for (r->state = RADIO_UP; r->state <= RADIO_NEW && strcmp(e, state_names[r->state]); r->state++) {}
            if (r->state <= RADIO_NEW && inet_pton(AF_INET, a, r->ip) == 1 &&
                sscanf(b, "%hhx:%hhx:%hhx:%hhx:%hhx:%hhx", &r->mac[0], &r->mac[1], &r->mac[2], &r->mac[3],
                       &r->mac[4], &r->mac[5]) == 6) {
                snprintf(r->package, sizeof r->package, "%.8s", c);
                r->channels = (uint8_t)channels;
                r->lock = (uint16_t)lock;
                r->rssi = (uint8_t)rssi;
                r->busy = (uint8_t)busy;
                continue;
            }
        }
        if (!strcmp(key, "subscription") &&
            sscanf(line, "%*s %15s %u %63s %63s %u %15s %u %u %n", a, &status, b, c, &pp_type, f, &model, &sw,
                   &name_at) == 8) {
            struct subscription *s = free_slot();
            uint8_t ipui[11] = { 0 };
            long home = strcmp(f, "-") ? strtol(f, NULL, 16) : -1;
            if (s && home < MAX_RPN) {
                s->dnr_len = number_digits(a, s->dnr);
                s->status = (uint8_t)status;
                hex_bytes(b, ipui, sizeof ipui);
                memcpy(&s->ipui, ipui, sizeof ipui);
                s->uak_nr = hex_bytes(c, s->uak, sizeof s->uak) > 0;
                s->pp_type = (uint8_t)pp_type;
                s->rpn = (int)home;
                s->model = model;
                s->sw_version = sw;
                snprintf(s->name, sizeof s->name, "%s", line + name_at);
                continue;
            }
        }
        fprintf(stderr, "%s:%d: not understood: %s\n", path, lineno, line);
        exit(1);
    }
    fclose(file);
}

/* ---------------------------------------------------------------- state */

static int administered(int rpn) { return radios[rpn].state == RADIO_UP || radios[rpn].state == RADIO_DOWN; }
static int running(int rpn) { return radios[rpn].state == RADIO_UP || radios[rpn].state == RADIO_NEW; }

static struct subscription *find_number(const struct dm_request *rq)
{
    for (int i = 0; i < MAX_SUBSCRIPTIONS; i++)
        if (subs[i].used && subs[i].dnr_len == rq->dnr_len && !memcmp(subs[i].dnr, rq->dnr, rq->dnr_len))
            return &subs[i];
    return NULL;
}

static struct subscription *number_slot(const struct dm_request *rq)
{
    struct subscription *s = find_number(rq);
    if (!s && (s = free_slot())) {
        s->dnr_len = rq->dnr_len;
        memcpy(s->dnr, rq->dnr, sizeof s->dnr);
    }
    return s;
}

static int registered_handsets(int rpn)
{
    int n = 0;
    for (int i = 0; i < MAX_SUBSCRIPTIONS; i++)
        n += subs[i].used && subs[i].status == DM_SUBSCR_SUBSCRIBED && subs[i].rpn == rpn;
    return n;
}

/* Follows the synchronisation chain of a radio to its root; returns the number of hops. */
static int hops_to_root(int rpn, int *root)
{
    int hops = 0;
    while (radios[rpn].lock != rpn && administered(radios[rpn].lock) && hops < MAX_RPN) {
        rpn = radios[rpn].lock;
        hops++;
    }
    *root = rpn;
    return hops;
}

static uint32_t uptime(const struct radio *r) { return (uint32_t)(time(NULL) - r->started); }

static void restart_radio(struct radio *r)
{
    r->started = time(NULL);
    r->reboots++;
}

static int save_visibility(void)
{
    char path[4200];
    FILE *file;

    snprintf(path, sizeof path, "%s/visadm.txt", datadir);
    if (!(file = fopen(path, "w"))) return 0;
    fprintf(file, "VISIBILITY INFORMATION:\n");
    for (int rpn = 0; rpn < MAX_RPN; rpn++) {
        int root, hops;
        if (!running(rpn)) continue;
        hops = hops_to_root(rpn, &root);
        fprintf(file, "RPN = %x, locked on %x at distance %03d from root %x:", rpn, radios[rpn].lock, hops, root);
        for (int other = 0; other < MAX_RPN; other++)
            if (other != rpn && running(other)) {
                if (radios[rpn].lock == other) fprintf(file, " %x/%u", other, radios[rpn].rssi);
                else if (radios[other].lock == rpn) fprintf(file, " %x/%u", other, radios[other].rssi);
            }
        fprintf(file, "\n");
    }
    return fclose(file) == 0;
}

/* ---------------------------------------------------------------- replies */

static void reply(const struct peer *to, uint8_t type, uint8_t result, const void *record, size_t size)
{
    struct dm_reply r;
    memset(&r, 0, sizeof r);
    r.head.type = type;
    r.head.action_result = result;
    r.head.invoke_id = to->rq->invoke_id;
    if (size) memcpy(&r.rec, record, size);
    sendto(to->sock, &r, DM_REPLY_HEAD_SIZE + size, 0, (const struct sockaddr *)&to->addr, sizeof to->addr);
}

static void action_result(const struct peer *to, int ok)
{
    reply(to, DM_ACTION_RESULT, ok ? DM_ACTION_NO_ERROR : DM_ACTION_ERROR, NULL, 0);
}

static void set_result(const struct peer *to, int ok)
{
    reply(to, DM_SET_RESULT, ok ? DM_RESULT_NO_ERROR : RESULT_CMIS_ERROR, NULL, 0);
}

static void send_board(const struct peer *to)
{
    BoardType b;
    memset(&b, 0, sizeof b);
    b.Ari = (int32_t)params.pari;
    b.Sari = (int32_t)params.sari;
    b.OpState = 1;
    for (int rpn = 0; rpn < MAX_RPN; rpn++) {
        if (administered(rpn)) b.ReqRadios[rpn / 8] |= (uint8_t)(1 << rpn % 8);
        if (running(rpn)) b.ActRadios[rpn / 8] |= (uint8_t)(1 << rpn % 8);
    }
    reply(to, DM_BOARD, 0, &b, sizeof b);
}

static void send_line_part(const struct peer *to, int rpn)
{
    RfpRecordType r;
    const struct radio *radio = &radios[rpn];
    memset(&r, 0, sizeof r);
    r.RfpId = (uint16_t)rpn;
    r.OpState = running(rpn);
    r.AdmState = administered(rpn);
    memcpy(r.MacAddr, radio->mac, sizeof r.MacAddr);
    memcpy(r.IpAddr, radio->ip, sizeof r.IpAddr);
    memcpy(r.PackId, radio->package, sizeof r.PackId);
    r.LinepartChannels = radio->channels;
    r.NrRegs = (uint8_t)registered_handsets(rpn);
    reply(to, DM_LINE_PART, 0, &r, sizeof r);
}

static uint32_t tpui(const struct subscription *s)
{
    return s->status == DM_SUBSCR_SUBSCRIBED && s->rpn >= 0 ? DM_TPUI_RPN_VALID | (uint32_t)s->rpn : 0;
}

static void send_subscription(const struct peer *to, const struct subscription *s)
{
    SubscriptionRecordType r;
    memset(&r, 0, sizeof r);
    memset(r.Ac, 0xFF, sizeof r.Ac);   /* PIN as BCD digits, F-filled */
    for (int i = 0; i < s->ac_len; i++)
        r.Ac[i / 2] = (uint8_t)(i % 2 ? (r.Ac[i / 2] & 0xF0) | (s->ac[i] - '0') : ((s->ac[i] - '0') << 4) | 0x0F);
    memcpy(r.Dnr, s->dnr, sizeof r.Dnr);
    r.DnrLength = s->dnr_len;
    r.Ipui = s->ipui;
    r.Tpui = tpui(s);
    memcpy(r.Uak, s->uak, sizeof r.Uak);
    r.UakNr = s->uak_nr;
    memcpy(r.Dck, s->dck, sizeof r.Dck);
    r.DckNr = s->dck_nr;
    r.DckStatus = s->dck_status;
    r.SubscrStatus = s->status;
    r.PpType = s->pp_type;
    r.PpNameLength = (uint8_t)strlen(s->name);
    memcpy(r.PpName, s->name, r.PpNameLength);
    memcpy(r.Park, s->park, sizeof r.Park);
    reply(to, DM_SUBSCRIPTION_RECORD, 0, &r, sizeof r);
}

/* Counters of a handset: [23] presence (1 present, 2 absent), [25] home RPN, [26] registration
   (0 registered, 255 absent), [27] model id, [29] software version. */
static uint8_t handset_counters(const struct subscription *s, uint32_t *counters)
{
    int subscribed = s->status == DM_SUBSCR_SUBSCRIBED && s->rpn >= 0;
    counters[23] = subscribed && running(s->rpn) ? 1 : 2;
    counters[25] = subscribed ? (uint32_t)s->rpn : 0;
    counters[26] = subscribed ? 0 : 255;
    counters[27] = s->model;
    counters[29] = s->sw_version;
    return 30;
}

static void send_term_stat(const struct peer *to, int object)
{
    TermStatType t;
    memset(&t, 0, sizeof t);
    t.AbsTime = (uint32_t)time(NULL);
    t.ObjectId = DM_LAST_OBJECT;
    if (object >= 0 && object < MAX_SUBSCRIPTIONS) {
        t.Length = handset_counters(&subs[object], t.PmData);
        t.ObjectId = (uint16_t)object;
    }
    reply(to, DM_TERM_STAT_DATA, 0, &t, sizeof t);
}

static void send_next_term_stat(const struct peer *to, int after)
{
    int object = after + 1;
    while (object < MAX_SUBSCRIPTIONS && !subs[object].used) object++;
    send_term_stat(to, object < MAX_SUBSCRIPTIONS ? object : -1);
}

static void send_board_statistics(const struct peer *to)
{
    DccPmDataType d;
    memset(&d, 0, sizeof d);
    for (int rpn = 0; rpn < MAX_RPN; rpn++) {
        d.PmData[0] += administered(rpn);
        d.PmData[1] += running(rpn);
    }
    for (int i = 0; i < MAX_SUBSCRIPTIONS; i++) {
        d.PmData[2] += subs[i].used;
        d.PmData[3] += subs[i].used && subs[i].status == DM_SUBSCR_SUBSCRIBED;
    }
    d.PmData[4] = requests_handled;
    d.PmData[5] = (uint32_t)(time(NULL) - dds_started);
    d.Length = 6;
    d.AbsTime = (uint32_t)time(NULL);
    reply(to, DM_DCC_PM_DATA, 0, &d, sizeof d);
}

static void send_radio_statistics(const struct peer *to, int rpn)
{
    RfpPmDataType p;
    memset(&p, 0, sizeof p);
    p.RfpId = (uint16_t)rpn;
    p.PmData[0] = uptime(&radios[rpn]);
    p.PmData[1] = radios[rpn].reboots;
    p.PmData[2] = (uint32_t)registered_handsets(rpn);
    p.PmData[3] = radios[rpn].channels;
    p.Length = 4;
    p.AbsTime = (uint32_t)time(NULL);
    reply(to, DM_RFP_PM_DATA, 0, &p, sizeof p);
}

/* A radio with calls (busy channels in its settings) has had them in use half of its time and
   been idle, at 0 %, the rest (counter i stands for 1 - i / channels occupied). */
static void send_channel_occupation(const struct peer *to, int rpn)
{
    RfpBearerOccType o;
    memset(&o, 0, sizeof o);
    o.RfpId = (uint16_t)rpn;
    uint32_t up = uptime(&radios[rpn]), in_calls = radios[rpn].busy ? up / 2 : 0;
    o.v1[radios[rpn].channels % 13] = up - in_calls;
    o.v1[(radios[rpn].channels - radios[rpn].busy) % 13] += in_calls;
    o.v2[radios[rpn].channels % 13] = uptime(&radios[rpn]);
    o.AbsTime = (uint32_t)time(NULL);
    reply(to, DM_RFP_BEARER_OCC, 0, &o, sizeof o);
}

static void send_sync_perf(const struct peer *to, int rpn)
{
    SyncPerfRecordType s;
    int root;
    memset(&s, 0, sizeof s);
    s.msg.src_rpn = (uint16_t)rpn;
    s.msg.hop = (uint8_t)hops_to_root(rpn, &root);
    s.msg.root_rpn = (uint16_t)root;
    s.msg.lock_rpn = radios[rpn].lock;
    s.msg.sync_st = 1;
    s.msg.mfr_counter = uptime(&radios[rpn]) * 25 / 4;     /* one multiframe every 160 ms */
    for (int other = 0; other < MAX_RPN && s.msg.visib_info.len < 30; other++) {
        int visible = other != rpn && running(other) &&
                      (radios[rpn].lock == other || radios[other].lock == rpn);
        if (visible) {
            s.msg.visib_info.rpn[s.msg.visib_info.len] = (uint16_t)other;
            s.msg.visib_info.sig_strength[s.msg.visib_info.len++] =
                radios[rpn].lock == other ? radios[rpn].rssi : radios[other].rssi;
        }
    }
    s.AbsTime = (uint32_t)time(NULL);
    reply(to, DM_SYNC_PERF_RECORD, 0, &s, sizeof s);
}

/* Logging switched on: the DDS reports each handset and its general counters, a radio its
   synchronisation and the bearers of the handsets at home on it. */
static void start_logging(const struct peer *to, int rpn)
{
    uint32_t now = (uint32_t)time(NULL);
    for (int i = 0; i < MAX_SUBSCRIPTIONS; i++) {
        const struct subscription *s = &subs[i];
        if (!s->used || s->status != DM_SUBSCR_SUBSCRIBED || (rpn >= 0 && s->rpn != rpn)) continue;
        if (rpn < 0) {
            TermPerfRecordType t;
            memset(&t, 0, sizeof t);
            t.PmId = (uint32_t)i;
            t.Length = handset_counters(s, t.PmData);
            t.AbsTime = now;
            t.DnrLength = s->dnr_len;
            memcpy(t.Dnr, s->dnr, sizeof t.Dnr);
            reply(to, DM_TERM_PERF_RECORD, 0, &t, sizeof t);
        } else {
            TbcRecordType b;
            MbcRecordType m;
            memset(&b, 0, sizeof b);
            b.PmId = (uint32_t)i;
            b.SlotPair = (uint8_t)(i % MAX_CHANNELS);
            b.Carrier = (uint8_t)(i % 10);
            b.Length = 1;
            b.PmData[0] = tpui(s);
            b.AbsTimeOfRelease = now;
            b.LinePartRfpId = (uint16_t)rpn;
            reply(to, DM_TBC_RECORD, 0, &b, sizeof b);
            memset(&m, 0, sizeof m);
            m.PmId = (uint32_t)i;
            m.Length = 1;
            m.PmData[0] = tpui(s);
            m.AbsTime = now;
            m.DnrLength = s->dnr_len;
            memcpy(m.Dnr, s->dnr, sizeof m.Dnr);
            reply(to, DM_MBC_RECORD, 0, &m, sizeof m);
        }
    }
    if (rpn >= 0) {
        send_sync_perf(to, rpn);
    } else {
        GenPerfRecordType g;
        memset(&g, 0, sizeof g);
        for (int i = 0; i < MAX_RPN; i++) g.PmData[0] += running(i);
        for (int i = 0; i < MAX_SUBSCRIPTIONS; i++) g.PmData[1] += subs[i].used && subs[i].status == DM_SUBSCR_SUBSCRIBED;
        g.Length = 2;
        g.AbsTime = now;
        reply(to, DM_GEN_PERF_RECORD, 0, &g, sizeof g);
    }
}

/* ---------------------------------------------------------------- requests */

/* Logging switched on at the radios: they log the bearers of their calls as the calls go on, so
   their records follow the replies a moment later (LOG_DELAY_MS), not with them. */
#define LOG_DELAY_MS 100
static struct { int due; struct timespec at; int sock; struct sockaddr_in addr; struct dm_request rq; } radio_logs;

static long ms_until(const struct timespec *at)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (at->tv_sec - now.tv_sec) * 1000 + (at->tv_nsec - now.tv_nsec) / 1000000;
}

static void send_radio_logs(void)
{
    struct peer to = { .sock = radio_logs.sock, .addr = radio_logs.addr, .rq = &radio_logs.rq };
    radio_logs.due = 0;
    for (int rpn = 0; rpn < MAX_RPN; rpn++)
        if (running(rpn)) start_logging(&to, rpn);
}

/* A request to the radios' multicast target: each operational radio answers. */
static void radio_request(const struct peer *to)
{
    for (int rpn = 0; rpn < MAX_RPN; rpn++) {
        if (!running(rpn)) continue;
        switch (to->rq->cmd) {
        case DM_GET_RFP_PM_DATA: send_radio_statistics(to, rpn); break;
        case DM_GET_RFP_CHAN_OCC_DATA: send_channel_occupation(to, rpn); break;
        case DM_TERM_TBC_SET_ALL: set_result(to, 1); break;
        default: return;   /* a radio ignores what is meant for the DDS */
        }
    }
    if (to->rq->cmd == DM_TERM_TBC_SET_ALL) {
        radio_logs.due = to->rq->value;
        radio_logs.sock = to->sock;
        radio_logs.addr = to->addr;
        radio_logs.rq = *to->rq;
        clock_gettime(CLOCK_MONOTONIC, &radio_logs.at);
        radio_logs.at.tv_nsec += LOG_DELAY_MS * 1000000L;
        radio_logs.at.tv_sec += radio_logs.at.tv_nsec / 1000000000L;
        radio_logs.at.tv_nsec %= 1000000000L;
    }
}

static void dds_request(const struct peer *to)
{
    const struct dm_request *rq = to->rq;
    struct subscription *s = rq->dnr_len ? find_number(rq) : NULL;
    int rpn = rq->rpn < MAX_RPN ? rq->rpn : 0, new_rpn = rq->new_rpn;

    switch (rq->cmd) {
    case DM_RETRIEVE_BOARD: send_board(to); break;
    case DM_RETRIEVE_LINE_PART:
        if (radios[rpn].state != RADIO_NONE && rq->rpn < MAX_RPN) send_line_part(to, rpn);
        else action_result(to, 0);
        break;
    case DM_CHANGE_LINE_PART_RPN:
        if (rq->rpn >= MAX_RPN || new_rpn >= MAX_RPN || radios[rpn].state == RADIO_NONE ||
            radios[new_rpn].state != RADIO_NONE) {
            set_result(to, 0);
            break;
        }
        radios[new_rpn] = radios[rpn];
        if (radios[new_rpn].lock == rpn) radios[new_rpn].lock = (uint16_t)new_rpn;
        memset(&radios[rpn], 0, sizeof radios[rpn]);
        for (int i = 0; i < MAX_RPN; i++)
            if (radios[i].state != RADIO_NONE && radios[i].lock == rpn) radios[i].lock = (uint16_t)new_rpn;
        for (int i = 0; i < MAX_SUBSCRIPTIONS; i++)
            if (subs[i].used && subs[i].rpn == rpn) subs[i].rpn = new_rpn;
        set_result(to, 1);
        break;
    case DM_CHANGE_LINE_PART_NOF_CHANNELS:
        if (rq->rpn < MAX_RPN && radios[rpn].state != RADIO_NONE && rq->value >= 1 && rq->value <= MAX_CHANNELS) {
            radios[rpn].channels = rq->value;
            set_result(to, 1);
        } else {
            set_result(to, 0);
        }
        break;
    case DM_REBOOT_LINE_PART:
    case DM_REMOVE_LINE_PART:
        if (rq->rpn >= MAX_RPN || radios[rpn].state == RADIO_NONE) {
            action_result(to, 0);
            break;
        }
        if (rq->cmd == DM_REBOOT_LINE_PART) restart_radio(&radios[rpn]);
        else memset(&radios[rpn], 0, sizeof radios[rpn]);
        action_result(to, 1);
        break;
    case DM_REBOOT_BOARD:
        dds_started = time(NULL);
        /* fall through - the radios restart with their controller */
    case DM_REBOOT_ALL:
        for (int i = 0; i < MAX_RPN; i++)
            if (radios[i].state != RADIO_NONE) restart_radio(&radios[i]);
        action_result(to, 1);
        break;
    case DM_IMPORT_RPNS: {
        int allowed = 0;
        for (int i = 0; i < params.length; i++)
            if (params.index[i] == RUNNING_MODE) allowed = params.val[i] & 0x20;
        for (int i = 0; allowed && i < MAX_RPN; i++)
            if (radios[i].state == RADIO_NEW) radios[i].state = RADIO_UP;
        action_result(to, allowed);
        break;
    }
    case DM_RESET_FILTER: action_result(to, 1); break;
    case DM_SAVE_VISIBILITY: action_result(to, save_visibility()); break;
    case DM_RETRIEVE_SUBSCRIPTION:
        if (s) {
            send_subscription(to, s);
        } else {   /* a number the DDS holds nothing for is free */
            struct subscription free_number = { .dnr_len = rq->dnr_len, .status = DM_SUBSCR_DISABLED, .rpn = -1 };
            memcpy(free_number.dnr, rq->dnr, sizeof free_number.dnr);
            send_subscription(to, &free_number);
        }
        break;
    case DM_RETRIEVE_SUBSCRIPTION_BY_OBJECT_ID:
        if (rq->rpn < MAX_SUBSCRIPTIONS && subs[rq->rpn].used) send_subscription(to, &subs[rq->rpn]);
        else action_result(to, 0);
        break;
    case DM_ALLOCATE_SUBSCRIPTION:
        if (!rq->dnr_len || (s && s->status != DM_SUBSCR_DISABLED) || !(s = number_slot(rq))) {
            action_result(to, 0);   /* number in use, or no room */
            break;
        }
        s->status = DM_SUBSCR_ALLOCATED;
        s->ipui = rq->ipui;
        s->ac_len = 0;
        s->rpn = -1;
        memset(s->uak, 0, sizeof s->uak);
        s->uak_nr = 0;
        action_result(to, 1);
        break;
    case DM_ENABLE_SUBSCRIPTION:
        if (!s || (s->status != DM_SUBSCR_ALLOCATED && s->status != DM_SUBSCR_ENABLED)) {
            action_result(to, 0);
            break;
        }
        s->status = DM_SUBSCR_ENABLED;
        s->ac_len = rq->ac_len;
        memcpy(s->ac, rq->ac, sizeof s->ac);
        memcpy(s->park, rq->park, sizeof s->park);
        action_result(to, 1);
        break;
    case DM_DISABLE_SUBSCRIPTION:
        if (s) {
            s->status = DM_SUBSCR_DISABLED;
            s->rpn = -1;
            s->ac_len = 0;
        }
        action_result(to, s != NULL);
        break;
    case DM_REMOVE_SUBSCRIPTION:
        if (s) s->used = 0;
        action_result(to, 1);
        break;
    case DM_RESTORE_SUBSCRIPTION:
    case DM_COPY_SUBSCRIPTION:
        if (!rq->dnr_len || !(s = number_slot(rq))) {
            action_result(to, 0);
            break;
        }
        /* a copy brings the handset's UAK, with which it is subscribed; a restore keeps its status */
        s->status = rq->cmd == DM_COPY_SUBSCRIPTION ? DM_SUBSCR_SUBSCRIBED : rq->value;
        s->pp_type = rq->pp_type;
        memcpy(s->uak, rq->uak, sizeof s->uak);
        s->uak_nr = 1;
        if (rq->cmd == DM_COPY_SUBSCRIPTION) {
            memcpy(s->park, rq->park, sizeof s->park);
        } else {
            s->ac_len = rq->ac_len;
            memcpy(s->ac, rq->ac, sizeof s->ac);
            s->ipui = rq->ipui;
            s->uak_nr = rq->uak_nr;
            memcpy(s->dck, rq->dck, sizeof s->dck);
            s->dck_nr = rq->dck_nr;
            s->dck_status = rq->dck_status;
        }
        action_result(to, 1);
        break;
    case DM_CHANGE_SUBSCRIPTION_PIN:
        if (s && s->status != DM_SUBSCR_DISABLED) {
            s->ac_len = rq->ac_len;
            memcpy(s->ac, rq->ac, sizeof s->ac);
        }
        action_result(to, s && s->status != DM_SUBSCR_DISABLED);
        break;
    case DM_MOVE_SUBSCRIPTION:
        if (s && s->status == DM_SUBSCR_SUBSCRIBED && new_rpn < MAX_RPN && administered(new_rpn)) {
            s->rpn = new_rpn;
            action_result(to, 1);
        } else {
            action_result(to, 0);
        }
        break;
    case DM_GET_FIRST_TERM_STAT_DATA: send_next_term_stat(to, -1); break;
    case DM_GET_NEXT_TERM_STAT_DATA: send_next_term_stat(to, rq->rpn); break;
    case DM_GET_SUBSCRIPTION_TERM_STAT_DATA:
        if (s) send_term_stat(to, (int)(s - subs));
        else action_result(to, 0);
        break;
    case DM_GET_DCC_PM_DATA: send_board_statistics(to); break;
    case DM_GET_RFP_PM_DATA:
    case DM_GET_RFP_CHAN_OCC_DATA: radio_request(to); break;
    case DM_TERM_TBC_SET_ALL:
        set_result(to, 1);
        if (rq->value) start_logging(to, -1);
        break;
    case DM_RETRIEVE_CNF_SYS_DATA: reply(to, DM_CNF_SYS_DATA, 0, &params, sizeof params); break;
    case DM_STORE_PARAMETER_DEVIATION_LIST:
        params.length = rq->params.length < 57 ? rq->params.length : 57;
        memcpy(params.index, rq->params.index, sizeof params.index);
        memcpy(params.val, rq->params.val, sizeof params.val);
        set_result(to, 1);
        break;
    default: action_result(to, 0); break;
    }
}

static int open_port(int port)
{
    struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons((uint16_t)port) };
    int sock = socket(AF_INET, SOCK_DGRAM, 0);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (sock < 0 || bind(sock, (struct sockaddr *)&addr, sizeof addr) < 0) {
        fprintf(stderr, "dds-standin: port %d: %s\n", port, strerror(errno));
        exit(1);
    }
    return sock;
}

int main(int argc, char **argv)
{
    struct pollfd ports[2];
    int radio_count = 0, subscription_count = 0;

    if (argc < 2) {
        fprintf(stderr, "usage: dds-standin SETTINGS [DATADIR]\n");
        return 2;
    }
    dds_started = time(NULL);
    for (int i = 0; i < MAX_RPN; i++) radios[i].started = dds_started;
    load_settings(argv[1]);
    if (argc > 2) snprintf(datadir, sizeof datadir, "%s", argv[2]);
    for (int i = 0; i < MAX_RPN; i++) radio_count += radios[i].state != RADIO_NONE;
    for (int i = 0; i < MAX_SUBSCRIPTIONS; i++) {
        subscription_count += subs[i].used;
        for (int b = 0; b < 4; b++) subs[i].park[b] = (uint8_t)(params.pari >> (24 - 8 * b));   /* at home */
    }
    ports[0].fd = open_port(dds_port);
    ports[1].fd = open_port(dap_port);
    ports[0].events = ports[1].events = POLLIN;
    printf("dds-standin: DDS on 127.0.0.1:%d, radios on 127.0.0.1:%d, %d radios, %d subscriptions, data in %s\n",
           dds_port, dap_port, radio_count, subscription_count, datadir);
    fflush(stdout);

    for (;;) {
        long wait = radio_logs.due ? ms_until(&radio_logs.at) : -1;
        if (poll(ports, 2, radio_logs.due && wait < 0 ? 0 : (int)wait) < 0 && errno != EINTR) return 1;
        if (radio_logs.due && ms_until(&radio_logs.at) <= 0) send_radio_logs();
        for (int p = 0; p < 2; p++) {
            struct dm_request rq;
            struct peer to = { .sock = ports[p].fd, .rq = &rq };
            socklen_t size = sizeof to.addr;
            if (!(ports[p].revents & POLLIN)) continue;
            if (recvfrom(ports[p].fd, &rq, sizeof rq, 0, (struct sockaddr *)&to.addr, &size) != sizeof rq) continue;
            requests_handled++;
            if (p == 0) dds_request(&to);
            else radio_request(&to);
        }
    }
}
