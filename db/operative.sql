-- Справочники оперативного отчета: тип профиля скважины и плановый НПВ скважины (в процентах).
CREATE TABLE IF NOT EXISTS "CRS_ref_profile_type" ("dbid" uuid PRIMARY KEY, "value" text);
CREATE TABLE IF NOT EXISTS "CRS_ref_well" ("dbid" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "uidWSWell" uuid NOT NULL, "planNPV" real);
