/*
 * Stand-in message layout of the DECT system link, shared by the ipdcmip stand-in
 * (stubs/ipdcmip/ipdcmip.c, loaded by Protocol.dll and FENVAVEL.dll) and the DDS stand-in
 * (stubs/DdsStandIn/dds.c). It is this project's own layout, not the DECT system's: both ends are
 * built by the same gcc on the same machine, so the structures travel in host byte order.
 *
 * A request is one struct dm_request (the encoders' length byte caps it at 255 bytes).
 * A reply is a struct dm_reply_head followed by the record of its message type, laid out as the
 * LayoutKind.Sequential classes of Protocol/src/ResponseData.cs marshal (checked below
 * against their Marshal.SizeOf).
 */
#ifndef DECTMSG_H
#define DECTMSG_H

#include <stddef.h>
#include <stdint.h>

/* Commands, one per request encoder of ipdcmip. */
enum dm_command {
    DM_RETRIEVE_BOARD = 1, DM_CHANGE_LINE_PART_RPN, DM_MOVE_SUBSCRIPTION, DM_CHANGE_LINE_PART_NOF_CHANNELS,
    DM_RETRIEVE_LINE_PART, DM_REBOOT_LINE_PART, DM_REBOOT_ALL, DM_RESET_FILTER, DM_REBOOT_BOARD,
    DM_SAVE_VISIBILITY, DM_REMOVE_LINE_PART, DM_RETRIEVE_SUBSCRIPTION, DM_RETRIEVE_SUBSCRIPTION_BY_OBJECT_ID,
    DM_ALLOCATE_SUBSCRIPTION, DM_ENABLE_SUBSCRIPTION, DM_DISABLE_SUBSCRIPTION, DM_REMOVE_SUBSCRIPTION,
    DM_RESTORE_SUBSCRIPTION, DM_COPY_SUBSCRIPTION, DM_CHANGE_SUBSCRIPTION_PIN, DM_GET_DCC_PM_DATA,
    DM_GET_RFP_PM_DATA, DM_GET_RFP_CHAN_OCC_DATA, DM_TERM_TBC_SET_ALL, DM_GET_FIRST_TERM_STAT_DATA,
    DM_GET_NEXT_TERM_STAT_DATA, DM_GET_SUBSCRIPTION_TERM_STAT_DATA, DM_RETRIEVE_CNF_SYS_DATA,
    DM_STORE_PARAMETER_DEVIATION_LIST, DM_IMPORT_RPNS
};

/* Message types and result codes, as ResponseData.Analyze reads them. */
enum dm_message_type {
    DM_SUBSCRIPTION_RECORD = 1, DM_BOARD, DM_LINE_PART, DM_EVENT_RECORD, DM_ALARM_RECORD, DM_ACTION_RESULT,
    DM_SET_RESULT, DM_TBC_RECORD, DM_RFP_BEARER_OCC, DM_MBC_RECORD, DM_BS_CHANNEL_OCC, DM_TERM_PERF_RECORD,
    DM_GEN_PERF_RECORD, DM_CHPERD_TYPE, DM_DCC_PM_DATA, DM_RFP_PM_DATA, DM_RSSI_RECORD, DM_TERM_STAT_DATA,
    DM_SYNC_PERF_RECORD, DM_G729_CHAN_OCC, DM_G729_INFO, DM_CNF_SYS_DATA, DM_BO_INFO, DM_MESSAGE_TYPES
};
#define DM_ACTION_NO_ERROR 1   /* ACTION_RESULT ok */
#define DM_ACTION_ERROR    2
#define DM_RESULT_NO_ERROR 5   /* SET_RESULT ok */
#define DM_LAST_OBJECT     0xFFFD /* term statistics walk ends here */

/* Subscription status (ResponseData.SUBSCRIPTION_STATUS). */
enum dm_subscr_status { DM_SUBSCR_DISABLED = 1, DM_SUBSCR_ALLOCATED, DM_SUBSCR_ENABLED, DM_SUBSCR_SUBSCRIBED };

/* TPUI as the web app reads it: bit 16 set means the low 10 bits hold the RPN. */
#define DM_TPUI_RPN_VALID 0x00010000u
#define DM_TPUI_RPN_MASK  0x000003FFu

/* ---- records, field for field as ResponseData declares them ---- */
typedef struct { int32_t Ari, Sari; uint8_t SystemType, OpState, ReqRadios[128], ActRadios[128]; } BoardType;
typedef struct { uint8_t Li, ipui[10]; } IpuiType;
typedef struct {
    uint8_t Ac[4], Dnr[15], DnrLength; IpuiType Ipui; uint32_t Tpui; uint8_t Uak[16], UakNr, Dck[8], DckNr,
    DckStatus, SubscrStatus, PpType, PpName[22], PpNameLength, Park[4];
} SubscriptionRecordType;
typedef struct {
    uint16_t RfpId; uint8_t OpState, AdmState, MacAddr[6], IpAddr[4], PackId[8], LinepartChannels, NrRegs;
} RfpRecordType;
typedef struct { uint8_t EventType; int32_t Par1, Par2; } EventRecordType;
typedef struct { uint32_t AbsTime; uint8_t AlarmQualifier, AlarmStatus, Length, ExtraInfo[10], ObjectID[16]; } AlarmRecordType;
typedef struct {
    uint8_t State; uint32_t PmId; uint8_t SlotPair, Carrier; uint32_t TbcDuration; uint8_t Length;
    uint32_t PmData[30], AbsTimeOfRelease; uint8_t BoardDccAddr; uint16_t LinePartRfpId;
} TbcRecordType;
typedef struct { uint16_t RfpId; uint32_t v1[13], AbsTime, v2[13]; } RfpBearerOccType;
typedef struct { uint32_t AbsTime, v[10]; } G729ChanOccType;
typedef struct {
    uint32_t PmId, CallDuration; uint8_t Length; uint32_t PmData[30], AbsTime; uint8_t DnrLength, Dnr[15];
} MbcRecordType;
typedef struct { uint32_t PmId; uint8_t Length; uint32_t PmData[30], AbsTime; uint8_t DnrLength, Dnr[15]; } TermPerfRecordType;
typedef struct { uint8_t Type, DccAddress, Length, PmData[180]; uint32_t AbsTime; } GenPerfRecordType;
typedef struct { uint8_t relays, g729s, subs; } StatsType;
typedef struct { uint8_t ie_id, ie_li; uint32_t ie_value; } IePariType;
typedef struct { uint8_t ie_id, ie_li; StatsType ie_value; } IeStatsType;
typedef struct { uint8_t ie_id, ie_li; uint32_t ie_value; } IeTimeType;
typedef struct { uint8_t ie_id, ie_li, ie_value[255]; } IeUnknownType;
typedef struct { uint32_t logtag; IePariType pari; IeStatsType stats; IeTimeType time; IeUnknownType unknown; } DapInfoType;
typedef struct { uint8_t len; uint16_t rpn[30]; uint8_t sig_strength[30]; uint32_t phase_dif[30]; } VisibInfoType;
typedef struct {
    uint16_t src_rpn, root_rpn; uint8_t hop; uint32_t mfr_counter; uint8_t reason, start_st, sync_st;
    uint16_t lock_rpn; uint8_t D0slot, D0carrier; uint16_t secondlock; VisibInfoType visib_info; DapInfoType dap_info;
} IrfpStatus;
typedef struct { IrfpStatus msg; uint32_t AbsTime; } SyncPerfRecordType;
typedef struct { uint8_t Length; uint32_t PmData[30], AbsTime; } DccPmDataType;
typedef struct { uint16_t RfpId; uint8_t Length; uint32_t PmData[30], AbsTime; } RfpPmDataType;
typedef struct { uint8_t RSSIValue[10][24]; uint32_t AbsTime; uint8_t State[12], Carrier[12]; } RssiRecordType;
typedef struct { uint8_t Length; uint32_t PmData[30], AbsTime; uint16_t ObjectId; } TermStatType;
typedef struct { int16_t no_channels; } G729InfoType;
typedef struct { uint8_t length, index[57], val[57]; uint32_t pari, sari; } ParamDevList;
typedef struct { uint8_t nbr_bo_daps; } BOInfoType;
typedef struct {
    uint32_t source; uint8_t status, command, reserved[10], data_li, data[184];
} PdReplyValueType;

_Static_assert(sizeof(BoardType) == 268 && sizeof(SubscriptionRecordType) == 92 && sizeof(RfpRecordType) == 24,
               "records must match ResponseData");
_Static_assert(sizeof(TbcRecordType) == 148 && sizeof(RfpBearerOccType) == 112 && sizeof(MbcRecordType) == 152 &&
               sizeof(TermPerfRecordType) == 148 && sizeof(GenPerfRecordType) == 188 && sizeof(SyncPerfRecordType) == 528,
               "records must match ResponseData");
_Static_assert(sizeof(DccPmDataType) == 128 && sizeof(RfpPmDataType) == 128 && sizeof(TermStatType) == 132 &&
               sizeof(ParamDevList) == 124 && sizeof(PdReplyValueType) == 204 && sizeof(RssiRecordType) == 268,
               "records must match ResponseData");

/* ---- request ---- */
struct dm_request {
    uint8_t  cmd;            /* enum dm_command */
    uint8_t  value;          /* filter status, number of channels, subscription status */
    uint16_t invoke_id;
    uint16_t rpn;            /* RfpId, object id */
    uint16_t new_rpn;
    uint8_t  dnr_len, dnr[15];   /* digits 0-9, 10 = '*', 11 = '#' */
    uint8_t  ac_len, ac[8];      /* PIN, ASCII digits */
    IpuiType ipui;           /* Li in bits */
    uint8_t  park[4], uak[16], uak_nr, dck[8], dck_nr, dck_status, pp_type;
    ParamDevList params;
};
_Static_assert(sizeof(struct dm_request) <= 255, "a request is at most 255 bytes");

/* ---- reply ---- */
struct dm_reply_head {
    uint8_t  type;           /* enum dm_message_type */
    uint8_t  action_type, action_result;
    uint16_t invoke_id;
    int32_t  addr, circ;
};
struct dm_reply {
    struct dm_reply_head head;
    union {
        BoardType board; SubscriptionRecordType subscr; RfpRecordType rfp; TbcRecordType tbc;
        RfpBearerOccType occ; MbcRecordType mbc; TermPerfRecordType term_perf; GenPerfRecordType gen_perf;
        SyncPerfRecordType sync_perf; DccPmDataType dcc_pm; RfpPmDataType rfp_pm; TermStatType term_stat;
        ParamDevList params;
    } rec;
};
#define DM_REPLY_HEAD_SIZE offsetof(struct dm_reply, rec)

#endif
