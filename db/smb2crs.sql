-- Интеграция СМБ, OIS Production и Эра-ремонты (src/smb2crs): загруженные данные OIS, проходка,
-- журнал интеграции и таблицы данных бурения (wsr_*), из которых загрузка СМБ считает факты скважин.
CREATE TABLE IF NOT EXISTS "CRS_ois_well" (
	"wellId" text PRIMARY KEY,
	"clusterId" text, "localityId" text, "localityName" text, "clusterName" text, "wellName" text, "dzoId" text, "dzoName" text,
	"Predpriyatie" text, "Obedinenie" text, "Tseh" text, "KustNomer" text, "KustLitera" text, "Rayon" text,
	"NachaloBurenia" integer, "OkonchanieBurenia" integer, "LizenzionnyiyUchastok" text, "DataVvodaVOsnovnyeFondy" integer,
	"HarakterRaboty" text, "DataNachalaRabotyPoHarakteru" integer,
	"explorationTimeBegin" timestamp, "explorationTimeEnd" timestamp, "vnrTimeBegin" timestamp, "vnrTimeEnd" timestamp, "enterDate" timestamp,
	"oilDebitActual" double precision, "oilDebitPlanned" double precision, "fluidDebitActual" double precision, "fluidDebitPlanned" double precision,
	"timeCreation" timestamp NOT NULL, "timeEditing" timestamp NOT NULL, "creatorName" text, "editorName" text
);
CREATE TABLE IF NOT EXISTS "CRS_ois_wellbore" (
	"wellId" text NOT NULL, "wellboreNum" integer NOT NULL, "wellboreUseTimeBegin" timestamp NOT NULL,
	"wellboreUseTimeEnd" timestamp, "wellboreDrillTimeBegin" timestamp, "wellboreDrillTimeEnd" timestamp,
	"explorationTimeBegin" timestamp, "explorationTimeEnd" timestamp, "vnrTimeBegin" timestamp, "vnrTimeEnd" timestamp,
	"exploitationTimeBegin" timestamp, "wellGeoNum" text,
	"oilDebitActual" double precision, "oilDebitPlanned" double precision, "fluidDebitActual" double precision, "fluidDebitPlanned" double precision,
	"timeCreation" timestamp NOT NULL, "timeEditing" timestamp NOT NULL, "creatorName" text, "editorName" text,
	PRIMARY KEY ("wellId", "wellboreNum", "wellboreUseTimeBegin")
);
CREATE TABLE IF NOT EXISTS "CRS_ois_well_plast" ("dbid" uuid PRIMARY KEY, "wellId" text, "plastId" text, "plastName" text, "timeCreation" timestamp NOT NULL, "timeEditing" timestamp NOT NULL, "creatorName" text, "editorName" text);
CREATE TABLE IF NOT EXISTS "CRS_ois_gosplan" (
	"OM_1" text NOT NULL,
	"PR_1" text NOT NULL,
	"MS_1" text NOT NULL,
	"PL_1" text NOT NULL,
	"GG_1" integer NOT NULL,
	"DD_1" integer NOT NULL,
	"DN_1" numeric,
	"DNP_1" numeric,
	"DNN_1" numeric,
	"DNM_1" numeric,
	"CHANGE_DATE" timestamp,
	"CNT_NEW_DOB" integer,
	"CNT_NEW_DOB_OPER" integer,
	"CNT_NEW_DOB_EXPL" integer,
	"AVG_DN_NEW" numeric,
	"AVG_TR_NEW" numeric,
	"CALC_TR_NEW" numeric,
	"CNT_DOB_END_YEAR" numeric,
	"CNT_INJ_END_YEAR" numeric,
	"CNT_WRK_DOB_END_YEAR" integer,
	"CNT_MECH_SKV" integer,
	"FOND_INJ_END_YEAR" integer,
	"FOND_WRK_INJ_END_YEAR" integer,
	"AVG_WRK_QJ" numeric,
	"AVG_WRK_CHNG_QJ" numeric,
	"AVG_QJ_NEW" numeric,
	"AVG_SO_WRK" numeric,
	"AVG_SO_CHNG" numeric,
	"AVG_SO_NEW" numeric,
	"AVG_QN_WRK" numeric,
	"AVG_QN_CHNG" numeric,
	"AVG_QV_INJ" numeric,
	"QJ" numeric,
	"QJ_CHNG" numeric,
	"QJ_NEW" numeric,
	"QJ_MECH" numeric,
	"QJ_NR" numeric,
	"QN_NR" numeric,
	"RA_INJ" numeric,
	"RA_INJ_NR" numeric,
	"COMP_INJ" numeric,
	"COMP_INJ_NR" numeric,
	"CNT_EXPL" numeric,
	"K_EXPL_N" numeric,
	"K_EXPL_INJ" numeric,
	"K_USED_N" numeric,
	"K_USED_INJ" numeric,
	"QJ_PL_YEAR" numeric,
	"QJ_PL_NR" numeric,
	"QG_YEAR" numeric,
	"QG_NR" numeric,
	"GF" numeric,
	"TR_NEW" numeric,
	"TR_CHNG" numeric,
	"TR_INJ" numeric,
	"QN_CHNG_OLD" numeric,
	"QN_CHNG" numeric,
	"POW_NEW" numeric,
	"SHIFT_MECH" numeric,
	"TR_NEW_CHNG" numeric,
	"CNT_NEW_YEAR" numeric,
	"CNT_NEW_OUT" numeric,
	"QN_DOWN" numeric,
	"QN_DOWN_SO" numeric,
	"QN_DOWN_QJ" numeric,
	"QN_DOWN_FOND" numeric,
	"CNT_EXPL_IN" numeric,
	"CNT_EXPL_OUT" numeric,
	"CNT_DOB_OUT" numeric,
	"CALC_QN_NEW" numeric,
	"CALC_QN_CHNG" numeric,
	"CHNG_QN_CHNG" numeric,
	"PER_CHNG_QN" numeric,
	"CNT_INJ_OUT" integer,
	"CNT_DOB_INJ_OUT" integer,
	"CNT_INJ_IN" integer,
	"BEG_REC_RES" numeric,
	"BEG_BAL_RES" numeric,
	"KOEFF_NI" numeric,
	"SEL_APP_ZAP" numeric,
	"RATE_SEL_APP_ZAP" numeric,
	"RATE_CUR_APP_ZAP" numeric,
	"AVG_DEPTH_HOLE" numeric,
	"DRILL_EXPL" numeric,
	"DRILL_EXPL_OIL" numeric,
	"DRILL_EXPL_OTHERS" numeric,
	"CNT_DOB" numeric,
	"PROST_CHNG" numeric,
	"CNT_N_PROST" numeric,
	"CNT_N_BD" numeric,
	"CNT_N_OSV" numeric,
	"CNT_N_KONS" numeric,
	"CNT_NAG_D" numeric,
	"CNT_NAG_PROST" numeric,
	"CNT_NAG_BD" numeric,
	"CNT_NAG_OSV" numeric,
	"CNT_NAG_KONS" numeric,
	"CNT_GAZ_D" numeric,
	"CNT_GAZ_PROST" numeric,
	"CNT_GAZ_BD" numeric,
	"CNT_GAZ_OSV" numeric,
	"CNT_GAZ_KONS" numeric,
	"CNT_VOD" numeric,
	"CNT_POGL" numeric,
	"CNT_LIKV" numeric,
	"CNT_KONTR" numeric,
	"CNT_KONS" numeric,
	"ST2_1" text,
	"timeCreation" timestamp NOT NULL, "timeEditing" timestamp NOT NULL, "creatorName" text, "editorName" text,
	PRIMARY KEY ("OM_1", "PR_1", "MS_1", "PL_1", "GG_1", "DD_1")
);
CREATE TABLE IF NOT EXISTS "CRS_smb_well_penetration" ("uidBaseWork" uuid PRIMARY KEY, "uidSmbGtm" uuid NOT NULL, "total" real, "effective" real, "recVersion" uuid NOT NULL,
	"year" integer NOT NULL DEFAULT 0, "month" integer NOT NULL DEFAULT 0, "day" integer NOT NULL DEFAULT 0,
	"penetration" double precision NOT NULL DEFAULT 0, "drillReason" uuid NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000');
CREATE INDEX IF NOT EXISTS "CRS_smb_well_penetration_uidSmbGtm" ON "CRS_smb_well_penetration" ("uidSmbGtm");
CREATE TABLE IF NOT EXISTS "CRS_smb_well_stady_wellbore" ("dbid" uuid PRIMARY KEY, "uidSmbWell" uuid NOT NULL, "uidSmbWellbore" uuid NOT NULL, "uidSmbGtm" uuid NOT NULL, "recVersion" uuid NOT NULL, "timeCreation" timestamp NOT NULL, "timeEditing" timestamp NOT NULL, "creatorName" text, "editorName" text);
CREATE TABLE IF NOT EXISTS "TblNarZakaz2Object" ("uidObject" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "CRS_integration_log" (
	"dbid" uuid PRIMARY KEY, "uidApp" uuid NOT NULL, "systemName" text, "timeBegin" timestamp NOT NULL, "timeEnd" timestamp,
	"isSuccess" boolean, "changesCount" integer, "messages" text
);

CREATE TABLE IF NOT EXISTS "wsr_activity" ("dbid" uuid PRIMARY KEY, "timeEnd" timestamp);
CREATE TABLE IF NOT EXISTS "wsr_drill_stage" ("dbid" uuid PRIMARY KEY, "uidStage" uuid NOT NULL, "uidWelltrack" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_drill_stage_fact" ("dbid" uuid PRIMARY KEY, "uidDrillStage" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_drill_activity" ("dbid" uuid PRIMARY KEY, "uidActivity" uuid NOT NULL, "uidDrillStageFact" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_welltrack" ("dbid" uuid PRIMARY KEY, "uidKind" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_wellbore" ("dbid" uuid PRIMARY KEY, "uidWelltrack" uuid NOT NULL, "uidLiquidationReason" uuid,
	"uidWell" uuid NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000');
CREATE TABLE IF NOT EXISTS "wsr_drill_base_work" (
	"dbid" uuid PRIMARY KEY, "uidDrillActivity" uuid NOT NULL, "uidWellbore" uuid NOT NULL,
	"penetration" real, "mdStart" double precision, "mdFinal" double precision
);
CREATE TABLE IF NOT EXISTS "REF_action_specific" ("dbid" uuid PRIMARY KEY, "uidAction" uuid NOT NULL, "uidDetail" uuid);
CREATE TABLE IF NOT EXISTS "wsr_drill_time_balance" ("dbid" uuid PRIMARY KEY, "uidDrillBaseWork" uuid NOT NULL, "uidActionSpecific" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_trajectory_point" ("dbid" uuid PRIMARY KEY, "azimuth" double precision, "zenith" double precision, "depth" double precision);
CREATE TABLE IF NOT EXISTS "wsr_equipment" ("dbid" uuid PRIMARY KEY, "uidClass" uuid NOT NULL, "name" text);
CREATE TABLE IF NOT EXISTS "wsr_equipment_work" ("dbid" uuid PRIMARY KEY, "uidWellPhase" uuid NOT NULL, "uidEquipment" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_bha_component" ("dbid" uuid PRIMARY KEY, "uidEquipmentWork" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_bha_element" ("dbid" uuid PRIMARY KEY, "uidBhaComponent" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_drill_tool_BIT" ("dbid" uuid PRIMARY KEY, "uidBhaElement" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_drill_tool_BHM" ("dbid" uuid PRIMARY KEY, "uidBhaElement" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_rig_component" ("dbid" uuid PRIMARY KEY, "uidEquipmentWork" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_drill_pump" ("dbid" uuid PRIMARY KEY, "uidRigComponent" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_cleaning_component" ("dbid" uuid PRIMARY KEY, "uidRigComponent" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_rig_position" ("dbid" uuid PRIMARY KEY, "uidKind" uuid NOT NULL, "uidComplex" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_work_fluid" ("dbid" uuid PRIMARY KEY, "uidComplex" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_mud_fluid" ("dbid" uuid PRIMARY KEY, "uidWorkFluid" uuid NOT NULL, "uidKind" uuid);
