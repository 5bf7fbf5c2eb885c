-- Stand-in for the udpsys user database: user roles, profiles and the event log, as its callers use them.
CREATE TABLE IF NOT EXISTS "udp_UserRoles" ("userName" text NOT NULL, "roleName" text NOT NULL, PRIMARY KEY ("userName", "roleName"));
CREATE TABLE IF NOT EXISTS "udp_Profiles" ("userName" text PRIMARY KEY, "uidCompany" uuid, "Be" text);
CREATE TABLE IF NOT EXISTS "udp_Log" ("dbid" uuid PRIMARY KEY, "timeEvent" timestamp NOT NULL, "userName" text, "uidModule" uuid NOT NULL, "moduleName" text, "msgText" text, "msgDetails" text);
CREATE TABLE IF NOT EXISTS "udp_Users" ("name" text PRIMARY KEY, "person" text);
