/*
 * Stand-in for ipdcmip.dll, the closed native encoder/decoder of DECT-system messages that
 * Protocol (ProtocolMessage, ResponseData) and FENVAVEL (DectSystem) P/Invoke. Mono finds
 * it as libipdcmip.so beside the assembly. It speaks the layout of dectmsg.h, which the DDS
 * stand-in (stubs/DdsStandIn) answers; only the exports the code calls are here.
 * The licence checks always refuse: this stand-in validates no key.
 */
#include <stdio.h>
#include <string.h>
#include "dectmsg.h"

/*
 * The callers pin managed byte arrays and pass only their address (numbers, PINs, IPUIs, PARKs,
 * UAKs), with no length or terminator. The runtime keeps an array's length in the 32-bit word
 * 8 bytes in front of its first element (Mono and 64-bit .NET alike); an empty array comes as NULL.
 */
static size_t arrlen(const uint8_t *p, size_t max)
{
    uint32_t n;
    if (!p) return 0;
    memcpy(&n, p - 8, sizeof n);
    return n < max ? n : max;
}

static void copy_arr(uint8_t *dst, const uint8_t *src, size_t max)
{
    memcpy(dst, src, arrlen(src, max));
}

/* ASCII number ('0'-'9', '*', '#') into digits; stops at the first other byte. */
static uint8_t put_dnr(uint8_t *digits, const uint8_t *dnr, size_t len)
{
    uint8_t n = 0;
    for (; n < len && n < 15; n++) {
        uint8_t c = dnr[n];
        if (c >= '0' && c <= '9') digits[n] = c - '0';
        else if (c == '*') digits[n] = 10;
        else if (c == '#') digits[n] = 11;
        else break;
    }
    return n;
}

static void put_ac(struct dm_request *rq, const uint8_t *ac)
{
    size_t n = arrlen(ac, sizeof rq->ac);
    memcpy(rq->ac, ac, n);
    rq->ac_len = (uint8_t)n;
}

/* The PARK bytes come from the PARI's hex text, so a short array is right-aligned. */
static void put_park(struct dm_request *rq, const uint8_t *park)
{
    size_t n = arrlen(park, 4);
    memcpy(rq->park + 4 - n, park, n);
}

static int send_request(struct dm_request *rq, uint8_t *length, uint8_t *message)
{
    memcpy(message, rq, sizeof *rq);
    *length = sizeof *rq;
    return 1;
}

#define REQUEST(command) \
    struct dm_request rq; \
    memset(&rq, 0, sizeof rq); \
    rq.cmd = (command); \
    rq.invoke_id = invoke_id; \
    (void)SystemType

#define NUMBER(dnr) rq.dnr_len = put_dnr(rq.dnr, (dnr), arrlen((dnr), 15))

int RetrieveBoard(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id)
{ REQUEST(DM_RETRIEVE_BOARD); return send_request(&rq, length, message); }

int RebootAll(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id)
{ REQUEST(DM_REBOOT_ALL); return send_request(&rq, length, message); }

int ResetFilter(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id)
{ REQUEST(DM_RESET_FILTER); return send_request(&rq, length, message); }

int RebootBoard(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id)
{ REQUEST(DM_REBOOT_BOARD); return send_request(&rq, length, message); }

int SaveVisibility(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id)
{ REQUEST(DM_SAVE_VISIBILITY); return send_request(&rq, length, message); }

int RetrieveCnfSysData(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id)
{ REQUEST(DM_RETRIEVE_CNF_SYS_DATA); return send_request(&rq, length, message); }

int ChangeLinePartRpn(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                      uint16_t RfpId, uint16_t newRfpId)
{ REQUEST(DM_CHANGE_LINE_PART_RPN); rq.rpn = RfpId; rq.new_rpn = newRfpId; return send_request(&rq, length, message); }

int ChangeLinePartNofChannels(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                              uint16_t RfpId, uint8_t NofChannels)
{ REQUEST(DM_CHANGE_LINE_PART_NOF_CHANNELS); rq.rpn = RfpId; rq.value = NofChannels; return send_request(&rq, length, message); }

int RetrieveLinePart(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, uint16_t RfpId)
{ REQUEST(DM_RETRIEVE_LINE_PART); rq.rpn = RfpId; return send_request(&rq, length, message); }

int RebootLinePart(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, uint16_t RfpId)
{ REQUEST(DM_REBOOT_LINE_PART); rq.rpn = RfpId; return send_request(&rq, length, message); }

int RemoveLinePart(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, uint16_t RfpId)
{ REQUEST(DM_REMOVE_LINE_PART); rq.rpn = RfpId; return send_request(&rq, length, message); }

int MoveSubscription(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                     const uint8_t *dnr, uint16_t newRfpId)
{ REQUEST(DM_MOVE_SUBSCRIPTION); NUMBER(dnr); rq.new_rpn = newRfpId; return send_request(&rq, length, message); }

int RetrieveSubscription(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                         const uint8_t *dnr, int address, int circuit)
{ REQUEST(DM_RETRIEVE_SUBSCRIPTION); NUMBER(dnr); (void)address; (void)circuit; return send_request(&rq, length, message); }

int RetrieveSubscriptionByObjectId(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                                   uint16_t object_id, int address, int circuit)
{
    REQUEST(DM_RETRIEVE_SUBSCRIPTION_BY_OBJECT_ID); rq.rpn = object_id; (void)address; (void)circuit;
    return send_request(&rq, length, message);
}

int AllocateSubscription(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                         const uint8_t *dnr, uint8_t li, const uint8_t *ipui)
{
    REQUEST(DM_ALLOCATE_SUBSCRIPTION); NUMBER(dnr);
    rq.ipui.Li = li;
    memcpy(rq.ipui.ipui, ipui, arrlen(ipui, (li + 7u) / 8 < 10 ? (li + 7u) / 8 : 10));
    return send_request(&rq, length, message);
}

int EnableSubscription(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                       const uint8_t *dnr, int address, int circuit, const uint8_t *Ac, const uint8_t *park)
{
    REQUEST(DM_ENABLE_SUBSCRIPTION); NUMBER(dnr); put_ac(&rq, Ac); put_park(&rq, park); (void)address; (void)circuit;
    return send_request(&rq, length, message);
}

int DisableSubscription(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                        const uint8_t *dnr, int address, int circuit)
{ REQUEST(DM_DISABLE_SUBSCRIPTION); NUMBER(dnr); (void)address; (void)circuit; return send_request(&rq, length, message); }

int RemoveSubscription(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                       const uint8_t *dnr, int address, int circuit)
{ REQUEST(DM_REMOVE_SUBSCRIPTION); NUMBER(dnr); (void)address; (void)circuit; return send_request(&rq, length, message); }

int RestoreSubscription(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, int Addr, int Circ,
                        const uint8_t *Dnr, uint8_t DnrLength, const uint8_t *Ac, uint8_t Li, const uint8_t *Ipui,
                        const uint8_t *Uak, uint8_t UakNr, const uint8_t *Dck, uint8_t DckNr, uint8_t DckStatus,
                        uint8_t SubscrStatus, uint8_t PpType)
{
    REQUEST(DM_RESTORE_SUBSCRIPTION); (void)Addr; (void)Circ;
    rq.dnr_len = put_dnr(rq.dnr, Dnr, DnrLength);
    put_ac(&rq, Ac);
    rq.ipui.Li = Li;
    copy_arr(rq.ipui.ipui, Ipui, sizeof rq.ipui.ipui);
    copy_arr(rq.uak, Uak, sizeof rq.uak);
    rq.uak_nr = UakNr;
    copy_arr(rq.dck, Dck, sizeof rq.dck);
    rq.dck_nr = DckNr;
    rq.dck_status = DckStatus;
    rq.value = SubscrStatus;
    rq.pp_type = PpType;
    return send_request(&rq, length, message);
}

int CopySubscription(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, const uint8_t *Dnr,
                     uint8_t DnrLength, const uint8_t *Park, const uint8_t *Uak, uint8_t SubscrStatus, uint8_t PpType)
{
    REQUEST(DM_COPY_SUBSCRIPTION);
    rq.dnr_len = put_dnr(rq.dnr, Dnr, DnrLength);
    put_park(&rq, Park);
    copy_arr(rq.uak, Uak, sizeof rq.uak);
    rq.value = SubscrStatus;
    rq.pp_type = PpType;
    return send_request(&rq, length, message);
}

int ChangeSubscriptionPIN(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                          const uint8_t *dnr, const uint8_t *Ac, const uint8_t *park, uint8_t SubscrStatus)
{
    REQUEST(DM_CHANGE_SUBSCRIPTION_PIN); NUMBER(dnr); put_ac(&rq, Ac); put_park(&rq, park); rq.value = SubscrStatus;
    return send_request(&rq, length, message);
}

int GetDccPmData(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, int Address)
{ REQUEST(DM_GET_DCC_PM_DATA); (void)Address; return send_request(&rq, length, message); }

int GetRfpPmData(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, int Address, int RfpIdx)
{ REQUEST(DM_GET_RFP_PM_DATA); (void)Address; (void)RfpIdx; return send_request(&rq, length, message); }

int GetRfpChanOccData(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, int Address, int RfpIdx)
{ REQUEST(DM_GET_RFP_CHAN_OCC_DATA); (void)Address; (void)RfpIdx; return send_request(&rq, length, message); }

int TermTBCSetAll(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, int Address, uint8_t FilterStatus)
{ REQUEST(DM_TERM_TBC_SET_ALL); (void)Address; rq.value = FilterStatus; return send_request(&rq, length, message); }

int GetFirstTermStatData(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, int Address)
{ REQUEST(DM_GET_FIRST_TERM_STAT_DATA); (void)Address; return send_request(&rq, length, message); }

int GetNextTermStatData(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, int Address,
                        uint16_t object_id)
{ REQUEST(DM_GET_NEXT_TERM_STAT_DATA); (void)Address; rq.rpn = object_id; return send_request(&rq, length, message); }

int GetSubcriptionTermStatData(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                               const uint8_t *dnr, int address, int circuit)
{
    REQUEST(DM_GET_SUBSCRIPTION_TERM_STAT_DATA); NUMBER(dnr); (void)address; (void)circuit;
    return send_request(&rq, length, message);
}

int StoreParameterDeviationList(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id,
                                const ParamDevList *ParList)
{ REQUEST(DM_STORE_PARAMETER_DEVIATION_LIST); rq.params = *ParList; return send_request(&rq, length, message); }

int ImportRPNs(uint8_t SystemType, uint8_t *length, uint8_t *message, uint16_t invoke_id, int Address)
{ REQUEST(DM_IMPORT_RPNS); (void)Address; return send_request(&rq, length, message); }

/*
 * Decodes one reply into the record of its type. Every record is cleared first, so the ones the
 * message does not carry read as zeros.
 */
int Analyze(uint8_t SystemType, uint16_t *length, const uint8_t *message, uint16_t *invoke_id, int32_t *Addr,
            int32_t *Circ, uint8_t *MessageType, BoardType *Brd, SubscriptionRecordType *Subscr, RfpRecordType *Rfp,
            EventRecordType *Event, AlarmRecordType *Alarm, uint8_t *ActionType, uint8_t *ActionResult,
            PdReplyValueType *PdReplyValue, TbcRecordType *TbcRecord, RfpBearerOccType *RfpBearerOccupation,
            G729ChanOccType *G729ChanOccupation, MbcRecordType *MbcRecord, TermPerfRecordType *TermPerfRecord,
            GenPerfRecordType *GenPerfRecord, SyncPerfRecordType *SyncPerfRecord, DccPmDataType *DccPmData,
            RfpPmDataType *RfpPmData, RssiRecordType *RssiRecord, TermStatType *TermStatRecord,
            G729InfoType *G729InfoRecord, ParamDevList *ParamListRecord, BOInfoType *BOInfoRecord)
{
    struct { void *record; size_t size; } records[DM_MESSAGE_TYPES] = {
        [DM_SUBSCRIPTION_RECORD] = { Subscr, sizeof *Subscr }, [DM_BOARD] = { Brd, sizeof *Brd },
        [DM_LINE_PART] = { Rfp, sizeof *Rfp }, [DM_EVENT_RECORD] = { Event, sizeof *Event },
        [DM_ALARM_RECORD] = { Alarm, sizeof *Alarm }, [DM_TBC_RECORD] = { TbcRecord, sizeof *TbcRecord },
        [DM_RFP_BEARER_OCC] = { RfpBearerOccupation, sizeof *RfpBearerOccupation },
        [DM_MBC_RECORD] = { MbcRecord, sizeof *MbcRecord }, [DM_TERM_PERF_RECORD] = { TermPerfRecord, sizeof *TermPerfRecord },
        [DM_GEN_PERF_RECORD] = { GenPerfRecord, sizeof *GenPerfRecord }, [DM_DCC_PM_DATA] = { DccPmData, sizeof *DccPmData },
        [DM_RFP_PM_DATA] = { RfpPmData, sizeof *RfpPmData }, [DM_RSSI_RECORD] = { RssiRecord, sizeof *RssiRecord },
        [DM_TERM_STAT_DATA] = { TermStatRecord, sizeof *TermStatRecord },
        [DM_SYNC_PERF_RECORD] = { SyncPerfRecord, sizeof *SyncPerfRecord },
        [DM_G729_CHAN_OCC] = { G729ChanOccupation, sizeof *G729ChanOccupation },
        [DM_G729_INFO] = { G729InfoRecord, sizeof *G729InfoRecord },
        [DM_CNF_SYS_DATA] = { ParamListRecord, sizeof *ParamListRecord }, [DM_BO_INFO] = { BOInfoRecord, sizeof *BOInfoRecord },
    };
    struct dm_reply_head head;
    (void)SystemType;

    for (int i = 0; i < DM_MESSAGE_TYPES; i++)
        if (records[i].record) memset(records[i].record, 0, records[i].size);
    memset(PdReplyValue, 0, sizeof *PdReplyValue);
    *MessageType = 0;
    if (*length < DM_REPLY_HEAD_SIZE) return 0;
    memcpy(&head, message, sizeof head);
    *invoke_id = head.invoke_id;
    *Addr = head.addr;
    *Circ = head.circ;
    *ActionType = head.action_type;
    *ActionResult = head.action_result;
    if (head.type < DM_MESSAGE_TYPES && records[head.type].record) {
        if (*length < DM_REPLY_HEAD_SIZE + records[head.type].size) return 0;
        memcpy(records[head.type].record, message + DM_REPLY_HEAD_SIZE, records[head.type].size);
    }
    *MessageType = head.type;
    return 1;
}

/* The subscription's circuit index: the individual part of its TPUI, without the RPN flag. */
int CalculateIndex(uint32_t uiTPUI)
{
    return (int)(uiTPUI & 0xFFFF);
}

/* PARK text of a PARI: its eight hex digits, as the web app writes a subscription's PARK. */
int GetPark(uint32_t pari, uint8_t *park)
{
    return snprintf((char *)park, 100, "%08X", pari);
}

int CheckLicence(uint32_t pari, uint32_t num, const char *licString)
{
    (void)pari; (void)num; (void)licString;
    return 0;
}

int CheckNewLicence(uint32_t pari, uint16_t pbxType, uint32_t num, uint16_t numG729Lics, uint16_t num2ChannelUpgrades,
                    const char *licString)
{
    (void)pari; (void)pbxType; (void)num; (void)numG729Lics; (void)num2ChannelUpgrades; (void)licString;
    return 0;
}

int CheckNewLicenceFull(uint32_t pari, uint16_t pbxType, uint32_t num, uint16_t numG729Lics,
                        uint16_t num2ChannelUpgrades, uint16_t numBranchOfficeDAPs, const char *licString)
{
    (void)pari; (void)pbxType; (void)num; (void)numG729Lics; (void)num2ChannelUpgrades; (void)numBranchOfficeDAPs;
    (void)licString;
    return 0;
}
