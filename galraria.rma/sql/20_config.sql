-- Configuration: people and supporters, system parameters and globals, organisations and their
-- sites (customers, factories, supporting organisations), service elements and support contracts.
-- sds_get_clients and sds_get_customers return the columns 30_rma.sql and 50_uploads.sql give them
-- (customers also their default ticket owner).
-- Procedures a page fills with its own fields (SDS_INSERT_*, SDS_UPDATE_*) take every field as an
-- argument DEFAULT NULL: on update NULL keeps the stored value. Inserts return the new id as NEW_ID.
-- What a login sees: its agent; profile (USERAUTH) ORG only its organisation, SITE and SELF only
-- its site.

ALTER TABLE agent ADD COLUMN IF NOT EXISTS contact_name text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS original_email text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS contact_phone text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS referrer_path text NOT NULL DEFAULT '';

-- Managed items of an organisation (computers and the like); STATUS ENABLED or DISABLED.
CREATE TABLE IF NOT EXISTS service_element (
	service_element_id   serial PRIMARY KEY,
	client_id            integer      NOT NULL REFERENCES client,
	site_id              integer      NOT NULL DEFAULT 0,
	service_element_name varchar(100) NOT NULL,
	status               varchar(10)  NOT NULL DEFAULT 'ENABLED',
	description          text         NOT NULL DEFAULT '',
	memory               varchar(50)  NOT NULL DEFAULT '',
	operating_system     varchar(100) NOT NULL DEFAULT ''
);

-- Support contracts of an organisation (0 = not tied to one); STATUS ENABLED or DISABLED.
CREATE TABLE IF NOT EXISTS contract (
	contract_id   serial PRIMARY KEY,
	agent_id      integer      NOT NULL REFERENCES agent,
	client_id     integer      NOT NULL DEFAULT 0,
	site_id       integer      NOT NULL DEFAULT 0,
	contract_name varchar(100) NOT NULL,
	description   text         NOT NULL DEFAULT '',
	status        varchar(10)  NOT NULL DEFAULT 'ENABLED'
);

-- Whether a login (agent, organisation, site, profile) sees a row of organisation c, site s.
CREATE OR REPLACE FUNCTION config_visible(a_agent integer, a_client integer, a_site integer,
	a_profile varchar, c client, s_site integer)
RETURNS boolean LANGUAGE sql STABLE AS $$
	SELECT c.agent_id = a_agent AND CASE upper(coalesce(a_profile, ''))
		WHEN 'ORG' THEN c.client_id = a_client
		WHEN 'SITE' THEN s_site = a_site
		WHEN 'SELF' THEN s_site = a_site
		ELSE true END
$$;

---------------------------------------------------------------------------------------------------
-- People

DROP TYPE IF EXISTS people_row CASCADE;
CREATE TYPE people_row AS ("PERSON_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer,
	"FULL_NAME" text, "FORENAMES" varchar, "LAST_NAME" varchar, "USERNAME" varchar, "EMAIL" varchar,
	"ACCESS_STATUS_DOMAIN_CODE" varchar, "ACCESS_LEVEL_DOMAIN_CODE" varchar,
	"PERSON_TYPE_DOMAIN_CODE" varchar);

-- People of organisation CLIENT_ID and site SITE_ID (0 = any) that the login sees, and EXTRA_PERSON.
CREATE OR REPLACE FUNCTION sds_get_people("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "EXTRA_PERSON" integer)
RETURNS SETOF people_row LANGUAGE sql STABLE AS $$
	SELECT p.person_id, p.client_id, p.site_id, trim(p.forenames || ' ' || p.last_name), p.forenames,
		p.last_name, p.username, p.e_mail_address, p.access_status_domain_code,
		p.access_level_domain_code, p.person_type_domain_code
	FROM person p JOIN client c ON c.client_id = p.client_id
	WHERE c.agent_id = "LOGIN_AGENT_ID" AND (p.person_id = "EXTRA_PERSON"
		OR ("CLIENT_ID" IN (0, p.client_id) AND "SITE_ID" IN (0, p.site_id)
			AND config_visible("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "USERAUTH", c, p.site_id)))
	ORDER BY p.last_name, p.forenames
$$;

DROP TYPE IF EXISTS supporter_row CASCADE;
CREATE TYPE supporter_row AS ("PERSON_ID" integer, "FULL_NAME" text, "ACCESS_STATUS_DOMAIN_CODE" varchar);

-- Support staff of the login's agent who can own tickets (person type SUPP, able to sign in,
-- enabled), and EXTRA_PERSON; CLIENT_ID and SITE_ID name the ticket's organisation and site.
CREATE OR REPLACE FUNCTION sds_get_supporters("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "EXTRA_PERSON" integer)
RETURNS SETOF supporter_row LANGUAGE sql STABLE AS $$
	SELECT p.person_id, trim(p.forenames || ' ' || p.last_name), p.access_status_domain_code
	FROM person p JOIN client c ON c.client_id = p.client_id
	WHERE c.agent_id = "LOGIN_AGENT_ID" AND (p.person_id = "EXTRA_PERSON"
		OR (p.person_type_domain_code = 'SUPP' AND p.access_level_domain_code <> 'NOLOGIN'
			AND p.access_status_domain_code NOT IN ('DISABLED', 'DELETED')))
	ORDER BY p.last_name, p.forenames
$$;

-- As sds_get_supporters, with the disabled support staff too.
CREATE OR REPLACE FUNCTION sds_get_supporters_extended("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "CLIENT_ID" integer, "SITE_ID" integer, "EXTRA_PERSON" integer)
RETURNS SETOF supporter_row LANGUAGE sql STABLE AS $$
	SELECT p.person_id, trim(p.forenames || ' ' || p.last_name), p.access_status_domain_code
	FROM person p JOIN client c ON c.client_id = p.client_id
	WHERE c.agent_id = "LOGIN_AGENT_ID" AND (p.person_id = "EXTRA_PERSON"
		OR (p.person_type_domain_code = 'SUPP' AND p.access_level_domain_code <> 'NOLOGIN'
			AND p.access_status_domain_code <> 'DELETED'))
	ORDER BY p.last_name, p.forenames
$$;

DROP TYPE IF EXISTS person_row CASCADE;
CREATE TYPE person_row AS ("PERSON_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer,
	"FULL_NAME" text, "USERNAME" varchar, "PASSWORD" varchar, "INITIALS" varchar,
	"FORENAMES" varchar, "LAST_NAME" varchar, "E_MAIL_ADDRESS" varchar, "EMAIL" varchar,
	"CONTACT_PHONE" varchar, "ACCESS_LEVEL_DOMAIN_CODE" varchar, "PROFILE_DOMAIN_CODE" varchar,
	"PERSON_TYPE_DOMAIN_CODE" varchar, "ACCESS_STATUS_DOMAIN_CODE" varchar, "USE_LANGUAGE" varchar,
	"TIMEZONE_ID" integer, "USER_SKIN" varchar, "USER_OPTIONS" text);

-- One person of organisation CLIENT_ID / site SITE_ID (0 = any) that the login sees; a login
-- always sees itself.
CREATE OR REPLACE FUNCTION sds_get_person("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "SPECIFIC_PERSON" integer)
RETURNS SETOF person_row LANGUAGE sql STABLE AS $$
	SELECT p.person_id, p.client_id, p.site_id, trim(p.forenames || ' ' || p.last_name), p.username,
		p.password, p.initials, p.forenames, p.last_name, p.e_mail_address, p.e_mail_address,
		p.contact_phone, p.access_level_domain_code, p.profile_domain_code,
		p.person_type_domain_code, p.access_status_domain_code, p.use_language, p.timezone_id,
		p.user_skin, p.user_options
	FROM person p JOIN client c ON c.client_id = p.client_id
	WHERE c.agent_id = "LOGIN_AGENT_ID" AND p.person_id = "SPECIFIC_PERSON"
		AND "CLIENT_ID" IN (0, p.client_id) AND "SITE_ID" IN (0, p.site_id)
		AND (p.person_id = "LOGIN_PERSON_ID"
			OR config_visible("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "USERAUTH", c, p.site_id))
$$;

-- The default ticket owner of a site (0 = none).
CREATE OR REPLACE FUNCTION sds_default_owner("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer)
RETURNS TABLE ("DEFAULT_ADVOCATE" integer) LANGUAGE sql STABLE AS $$
	SELECT s.default_advocate FROM site s JOIN client c ON c.client_id = s.client_id
	WHERE c.agent_id = "LOGIN_AGENT_ID" AND s.site_id = "SITE_ID" AND "CLIENT_ID" IN (0, s.client_id)
$$;

-- A new person of a site; the person type follows the site (SUPP for a supporting organisation,
-- else CLIENT) unless given. ERRCODE 1: the username is taken within the agent.
CREATE OR REPLACE FUNCTION sds_insert_person("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer,
	"USERNAME" varchar DEFAULT NULL, "PASSWORD" varchar DEFAULT NULL, "INITIALS" varchar DEFAULT NULL,
	"FORENAMES" varchar DEFAULT NULL, "LAST_NAME" varchar DEFAULT NULL,
	"E_MAIL_ADDRESS" varchar DEFAULT NULL, "CONTACT_PHONE" varchar DEFAULT NULL,
	"ACCESS_LEVEL_DOMAIN_CODE" varchar DEFAULT NULL, "PROFILE_DOMAIN_CODE" varchar DEFAULT NULL,
	"PERSON_TYPE_DOMAIN_CODE" varchar DEFAULT NULL, "ACCESS_STATUS_DOMAIN_CODE" varchar DEFAULT NULL,
	"USE_LANGUAGE" varchar DEFAULT NULL, "TIMEZONE_ID" integer DEFAULT NULL,
	"USER_SKIN" varchar DEFAULT NULL, "USER_OPTIONS" varchar DEFAULT NULL,
	OUT "NEW_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	"NEW_ID" := 0;
	IF EXISTS (SELECT 1 FROM person p JOIN client c ON c.client_id = p.client_id
			WHERE c.agent_id = "LOGIN_AGENT_ID" AND lower(p.username) = lower("USERNAME")) THEN
		"ERRCODE" := 1;
		RETURN;
	END IF;
	INSERT INTO person (client_id, site_id, username, password, initials, forenames, last_name,
		e_mail_address, contact_phone, access_level_domain_code, profile_domain_code,
		person_type_domain_code, access_status_domain_code, use_language, timezone_id, user_skin,
		user_options)
	SELECT s.client_id, s.site_id, coalesce("USERNAME", ''), coalesce("PASSWORD", ''),
		coalesce("INITIALS", ''), coalesce("FORENAMES", ''), coalesce("LAST_NAME", ''),
		coalesce("E_MAIL_ADDRESS", ''), coalesce("CONTACT_PHONE", ''),
		coalesce("ACCESS_LEVEL_DOMAIN_CODE", 'NOLOGIN'), coalesce("PROFILE_DOMAIN_CODE", 'SELF'),
		coalesce("PERSON_TYPE_DOMAIN_CODE", CASE s.site_type WHEN 'SUPP' THEN 'SUPP' ELSE 'CLIENT' END),
		coalesce("ACCESS_STATUS_DOMAIN_CODE", 'ENABLED'), coalesce("USE_LANGUAGE", 'default'),
		coalesce("TIMEZONE_ID", 99), coalesce("USER_SKIN", ''), coalesce("USER_OPTIONS", '')
	FROM site s JOIN client c ON c.client_id = s.client_id
	WHERE s.site_id = "SITE_ID" AND c.agent_id = "LOGIN_AGENT_ID"
	RETURNING person_id INTO "NEW_ID";
	"NEW_ID" := coalesce("NEW_ID", 0);
	"ERRCODE" := CASE WHEN "NEW_ID" = 0 THEN 2 ELSE 0 END;
END
$$;

-- Changes the given fields of a person (NULL keeps a field). ERRCODE 1: the username is taken.
CREATE OR REPLACE FUNCTION sds_update_person("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "SPECIFIC_PERSON" integer,
	"USERNAME" varchar DEFAULT NULL, "PASSWORD" varchar DEFAULT NULL, "INITIALS" varchar DEFAULT NULL,
	"FORENAMES" varchar DEFAULT NULL, "LAST_NAME" varchar DEFAULT NULL,
	"E_MAIL_ADDRESS" varchar DEFAULT NULL, "CONTACT_PHONE" varchar DEFAULT NULL,
	"ACCESS_LEVEL_DOMAIN_CODE" varchar DEFAULT NULL, "PROFILE_DOMAIN_CODE" varchar DEFAULT NULL,
	"PERSON_TYPE_DOMAIN_CODE" varchar DEFAULT NULL, "ACCESS_STATUS_DOMAIN_CODE" varchar DEFAULT NULL,
	"USE_LANGUAGE" varchar DEFAULT NULL, "TIMEZONE_ID" integer DEFAULT NULL,
	"USER_SKIN" varchar DEFAULT NULL, "USER_OPTIONS" varchar DEFAULT NULL,
	OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	IF EXISTS (SELECT 1 FROM person p JOIN client c ON c.client_id = p.client_id
			WHERE c.agent_id = "LOGIN_AGENT_ID" AND lower(p.username) = lower("USERNAME")
				AND p.person_id <> "SPECIFIC_PERSON") THEN
		"ERRCODE" := 1;
		RETURN;
	END IF;
	UPDATE person p SET username = coalesce("USERNAME", p.username),
		password = coalesce("PASSWORD", p.password), initials = coalesce("INITIALS", p.initials),
		forenames = coalesce("FORENAMES", p.forenames), last_name = coalesce("LAST_NAME", p.last_name),
		e_mail_address = coalesce("E_MAIL_ADDRESS", p.e_mail_address),
		contact_phone = coalesce("CONTACT_PHONE", p.contact_phone),
		access_level_domain_code = coalesce("ACCESS_LEVEL_DOMAIN_CODE", p.access_level_domain_code),
		profile_domain_code = coalesce("PROFILE_DOMAIN_CODE", p.profile_domain_code),
		person_type_domain_code = coalesce("PERSON_TYPE_DOMAIN_CODE", p.person_type_domain_code),
		access_status_domain_code = coalesce("ACCESS_STATUS_DOMAIN_CODE", p.access_status_domain_code),
		use_language = coalesce("USE_LANGUAGE", p.use_language),
		timezone_id = coalesce("TIMEZONE_ID", p.timezone_id), user_skin = coalesce("USER_SKIN", p.user_skin),
		user_options = coalesce("USER_OPTIONS", p.user_options)
	FROM client c
	WHERE c.client_id = p.client_id AND c.agent_id = "LOGIN_AGENT_ID" AND p.person_id = "SPECIFIC_PERSON";
	"ERRCODE" := 0;
END
$$;

-- The agents (before sign-in).
CREATE OR REPLACE FUNCTION sds_agent_detail_list("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS TABLE ("AGENT_ID" integer, "AGENT_NAME" varchar, "AGENT_DESCRIPTION" varchar,
	"AGENT_LOGO" varchar, "AGENT_LIVERY" varchar) LANGUAGE sql STABLE AS $$
	SELECT agent_id, agent_name, agent_description, agent_logo, agent_livery FROM agent ORDER BY agent_id
$$;

-- Enabled support staff the login sees.
CREATE OR REPLACE FUNCTION sds_report_valid_supporters("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS TABLE ("PERSON_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer, "FORENAMES" varchar,
	"LAST_NAME" varchar, "USERNAME" varchar) LANGUAGE sql STABLE AS $$
	SELECT p.person_id, p.client_id, p.site_id, p.forenames, p.last_name, p.username
	FROM person p JOIN client c ON c.client_id = p.client_id
	WHERE c.agent_id = "LOGIN_AGENT_ID" AND p.person_type_domain_code = 'SUPP'
		AND p.access_level_domain_code <> 'NOLOGIN'
		AND p.access_status_domain_code NOT IN ('DISABLED', 'DELETED')
	ORDER BY p.last_name, p.forenames
$$;

---------------------------------------------------------------------------------------------------
-- System parameters, licence keys, globals

-- Creates or changes one parameter of a scope (names compared in any letter case).
CREATE OR REPLACE FUNCTION sds_update_system_parameter("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"SPECIFIC_AGENT_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer, "PARAMETER_NAME" varchar,
	"PARAMETER_VALUE" varchar, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO system_parameter (agent_id, client_id, site_id, parameter_name, parameter_value)
	VALUES ("SPECIFIC_AGENT_ID", "CLIENT_ID", "SITE_ID", "PARAMETER_NAME", coalesce("PARAMETER_VALUE", ''))
	ON CONFLICT (agent_id, client_id, site_id, upper(parameter_name))
	DO UPDATE SET parameter_value = EXCLUDED.parameter_value;
	"ERRCODE" := 0;
END
$$;

-- The licence keys: parameters named KEY...
CREATE OR REPLACE FUNCTION sds_get_licence_keys("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS TABLE ("PARAMETER_NAME" varchar, "PARAMETER_VALUE" text) LANGUAGE sql STABLE AS $$
	SELECT parameter_name, parameter_value FROM system_parameter
	WHERE upper(parameter_name) LIKE 'KEY%' ORDER BY parameter_name
$$;

-- The global options of the login's agent: its name, branding and support contacts.
CREATE OR REPLACE FUNCTION sds_get_globals("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS TABLE ("AGENT_NAME" varchar, "AGENT_DESCRIPTION" varchar, "AGENT_LOGO" varchar,
	"AGENT_LIVERY" varchar, "SUPPORT_EMAIL" varchar, "SUPPORT_PHONE" varchar,
	"SUPPORT_MESSAGE" varchar) LANGUAGE sql STABLE AS $$
	SELECT agent_name, agent_description, agent_logo, agent_livery, support_email, support_phone,
		support_message
	FROM agent WHERE agent_id = "LOGIN_AGENT_ID"
$$;

CREATE OR REPLACE FUNCTION sds_update_globals("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"AGENT_NAME" varchar DEFAULT NULL, "AGENT_DESCRIPTION" varchar DEFAULT NULL,
	"AGENT_LOGO" varchar DEFAULT NULL, "AGENT_LIVERY" varchar DEFAULT NULL,
	"SUPPORT_EMAIL" varchar DEFAULT NULL, "SUPPORT_PHONE" varchar DEFAULT NULL,
	"SUPPORT_MESSAGE" varchar DEFAULT NULL, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE agent a SET agent_name = coalesce("AGENT_NAME", a.agent_name),
		agent_description = coalesce("AGENT_DESCRIPTION", a.agent_description),
		agent_logo = coalesce("AGENT_LOGO", a.agent_logo),
		agent_livery = coalesce("AGENT_LIVERY", a.agent_livery),
		support_email = coalesce("SUPPORT_EMAIL", a.support_email),
		support_phone = coalesce("SUPPORT_PHONE", a.support_phone),
		support_message = coalesce("SUPPORT_MESSAGE", a.support_message)
	WHERE a.agent_id = "LOGIN_AGENT_ID";
	"ERRCODE" := 0;
END
$$;

---------------------------------------------------------------------------------------------------
-- Organisations

-- Organisations the login sees: SPECIFIC_CLIENT alone when not 0; FILTER CUSTOMER or MANUF those
-- of that type or with such sites (ALL or '' every one); EXTRA_CLIENT always.
CREATE OR REPLACE FUNCTION sds_get_clients("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"SPECIFIC_CLIENT" integer, "EXTRA_CLIENT" integer, "FILTER" varchar)
RETURNS TABLE ("CLIENT_ID" integer, "CLIENT_NAME" varchar, "STATUS" varchar, "TYPE" varchar)
LANGUAGE sql STABLE AS $$
	SELECT c.client_id, c.client_name, c.status, c.type
	FROM client c
	WHERE c.agent_id = "LOGIN_AGENT_ID" AND (c.client_id = "EXTRA_CLIENT"
		OR ("SPECIFIC_CLIENT" IN (0, c.client_id)
			AND (upper(coalesce("FILTER", '')) IN ('', 'ALL') OR c.type = upper("FILTER")
				OR EXISTS (SELECT 1 FROM site s WHERE s.client_id = c.client_id AND s.site_type = upper("FILTER")))
			AND (upper(coalesce("USERAUTH", '')) NOT IN ('ORG', 'SITE', 'SELF') OR c.client_id = "LOGIN_CLIENT_ID")))
	ORDER BY c.client_name
$$;

-- Enabled organisations the login sees.
CREATE OR REPLACE FUNCTION sds_report_valid_organisations("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS TABLE ("CLIENT_ID" integer, "CLIENT_NAME" varchar, "TYPE" varchar) LANGUAGE sql STABLE AS $$
	SELECT client_id, client_name, type FROM client
	WHERE agent_id = "LOGIN_AGENT_ID" AND status NOT IN ('DISABLED', 'DELETED')
		AND (upper(coalesce("USERAUTH", '')) NOT IN ('ORG', 'SITE', 'SELF') OR client_id = "LOGIN_CLIENT_ID")
	ORDER BY client_name
$$;

CREATE OR REPLACE FUNCTION sds_insert_client("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_NAME" varchar DEFAULT NULL, "TYPE" varchar DEFAULT NULL, "STATUS" varchar DEFAULT NULL,
	"CLIENT_LANGUAGE" varchar DEFAULT NULL, "CLIENT_TIMEZONE" integer DEFAULT NULL,
	"CLIENT_LOGO" varchar DEFAULT NULL, "CLIENT_SKIN" varchar DEFAULT NULL,
	"CLIENT_OPTIONS" varchar DEFAULT NULL, OUT "NEW_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO client (agent_id, client_name, type, status, client_language, client_timezone,
		client_logo, client_skin, client_options)
	VALUES ("LOGIN_AGENT_ID", coalesce("CLIENT_NAME", ''), coalesce("TYPE", 'CUSTOMER'),
		coalesce("STATUS", 'ENABLED'), coalesce("CLIENT_LANGUAGE", 'default'),
		coalesce("CLIENT_TIMEZONE", 99), coalesce("CLIENT_LOGO", ''), coalesce("CLIENT_SKIN", ''),
		coalesce("CLIENT_OPTIONS", ''))
	RETURNING client_id INTO "NEW_ID";
	"ERRCODE" := 0;
END
$$;

CREATE OR REPLACE FUNCTION sds_update_client("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "SPECIFIC_CLIENT" integer,
	"CLIENT_NAME" varchar DEFAULT NULL, "TYPE" varchar DEFAULT NULL, "STATUS" varchar DEFAULT NULL,
	"CLIENT_LANGUAGE" varchar DEFAULT NULL, "CLIENT_TIMEZONE" integer DEFAULT NULL,
	"CLIENT_LOGO" varchar DEFAULT NULL, "CLIENT_SKIN" varchar DEFAULT NULL,
	"CLIENT_OPTIONS" varchar DEFAULT NULL, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE client c SET client_name = coalesce("CLIENT_NAME", c.client_name),
		type = coalesce("TYPE", c.type), status = coalesce("STATUS", c.status),
		client_language = coalesce("CLIENT_LANGUAGE", c.client_language),
		client_timezone = coalesce("CLIENT_TIMEZONE", c.client_timezone),
		client_logo = coalesce("CLIENT_LOGO", c.client_logo),
		client_skin = coalesce("CLIENT_SKIN", c.client_skin),
		client_options = coalesce("CLIENT_OPTIONS", c.client_options)
	WHERE c.client_id = "SPECIFIC_CLIENT" AND c.agent_id = "LOGIN_AGENT_ID";
	"ERRCODE" := 0;
END
$$;

---------------------------------------------------------------------------------------------------
-- Sites: customers (CUSTOMER), factories (MANUF) and supporting organisations (SUPP)

DROP TYPE IF EXISTS site_row CASCADE;
CREATE TYPE site_row AS ("SITE_ID" integer, "CLIENT_ID" integer, "SITE_NAME" varchar,
	"CLIENT_NAME" varchar, "SITE_TYPE" varchar, "SITE_STATUS" varchar, "ADDRESS" text,
	"ADDRESS2" text, "ADDRESS3" text, "POST_CODE" varchar, "SWITCHBOARD" varchar,
	"SITE_LANGUAGE" varchar, "SITE_TIMEZONE" integer, "SITE_LOGO" text, "SITE_SKIN" varchar,
	"SITE_OPTIONS" text, "DEFAULT_ADVOCATE" integer);

-- Sites of type a_type (NULL = any) of organisation a_client (0 = any) that the login sees:
-- a_site alone when not 0, a_extra always.
CREATE OR REPLACE FUNCTION config_sites(a_agent integer, a_client integer, a_site integer,
	a_profile varchar, a_type varchar, a_selected integer, a_specific integer, a_extra integer)
RETURNS SETOF site_row LANGUAGE sql STABLE AS $$
	SELECT s.site_id, s.client_id, s.site_name, c.client_name, s.site_type, s.site_status, s.address,
		s.address2, s.address3, s.post_code, s.switchboard, s.site_language, s.site_timezone,
		s.site_logo, s.site_skin, s.site_options, s.default_advocate
	FROM site s JOIN client c ON c.client_id = s.client_id
	WHERE c.agent_id = a_agent AND (s.site_id = a_extra
		OR (a_selected IN (0, s.client_id) AND a_specific IN (0, s.site_id)
			AND (a_type IS NULL OR s.site_type = a_type)
			AND config_visible(a_agent, a_client, a_site, a_profile, c, s.site_id)))
	ORDER BY c.client_name, s.site_name
$$;

DROP FUNCTION IF EXISTS sds_get_customers(integer, integer, integer, integer, varchar, integer, integer, integer);
CREATE OR REPLACE FUNCTION sds_get_customers("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"SELECTED_CLIENT" integer, "SPECIFIC_SITE" integer, "EXTRA_SITE" integer)
RETURNS TABLE ("SITE_ID" integer, "CLIENT_ID" integer, "SITE_NAME" varchar, "CLIENT_NAME" varchar,
	"SITE_STATUS" varchar, "ADDRESS" text, "ADDRESS2" text, "ADDRESS3" text, "POST_CODE" varchar,
	"SWITCHBOARD" varchar, "DEFAULT_ADVOCATE" integer)
LANGUAGE sql STABLE AS $$
	-- one site asked by id is read whatever its type (letterheads, customer key values)
	SELECT "SITE_ID", "CLIENT_ID", "SITE_NAME", "CLIENT_NAME", "SITE_STATUS", "ADDRESS", "ADDRESS2",
		"ADDRESS3", "POST_CODE", "SWITCHBOARD", "DEFAULT_ADVOCATE"
	FROM config_sites("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "USERAUTH",
		CASE WHEN "SPECIFIC_SITE" = 0 THEN 'CUSTOMER' END, "SELECTED_CLIENT", "SPECIFIC_SITE", "EXTRA_SITE")
$$;

CREATE OR REPLACE FUNCTION sds_get_factories("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"SELECTED_CLIENT" integer, "SPECIFIC_SITE" integer)
RETURNS SETOF site_row LANGUAGE sql STABLE AS $$
	SELECT * FROM config_sites("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "USERAUTH",
		'MANUF', "SELECTED_CLIENT", "SPECIFIC_SITE", 0)
$$;

CREATE OR REPLACE FUNCTION sds_get_supporting_orgs("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"SELECTED_CLIENT" integer, "SPECIFIC_SITE" integer)
RETURNS SETOF site_row LANGUAGE sql STABLE AS $$
	SELECT * FROM config_sites("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "USERAUTH",
		'SUPP', "SELECTED_CLIENT", "SPECIFIC_SITE", 0)
$$;

-- The organisation and site of a site.
CREATE OR REPLACE FUNCTION sds_get_customer_key_values("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"SITE_ID" integer)
RETURNS TABLE ("CLIENT_ID" integer, "SITE_ID" integer) LANGUAGE sql STABLE AS $$
	SELECT s.client_id, s.site_id FROM site s JOIN client c ON c.client_id = s.client_id
	WHERE c.agent_id = "LOGIN_AGENT_ID" AND s.site_id = "SITE_ID"
$$;

-- Creates (a_site 0) or changes a site of type a_type; NULL fields are kept (defaults on create).
CREATE OR REPLACE FUNCTION config_site_save(a_agent integer, a_type varchar, a_client integer,
	a_site integer, a_name varchar, a_status varchar, a_address varchar, a_address2 varchar,
	a_address3 varchar, a_post_code varchar, a_switchboard varchar, a_language varchar,
	a_timezone integer, a_logo varchar, a_skin varchar, a_options varchar, a_advocate integer)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
	id integer;
BEGIN
	IF NOT EXISTS (SELECT 1 FROM client WHERE client_id = a_client AND agent_id = a_agent) THEN
		RETURN 0;
	END IF;
	IF coalesce(a_site, 0) = 0 THEN
		INSERT INTO site (client_id, site_type, site_name, site_status, address, address2, address3,
			post_code, switchboard, site_language, site_timezone, site_logo, site_skin, site_options,
			default_advocate)
		VALUES (a_client, a_type, coalesce(a_name, ''), coalesce(a_status, 'ENABLED'),
			coalesce(a_address, ''), coalesce(a_address2, ''), coalesce(a_address3, ''),
			coalesce(a_post_code, ''), coalesce(a_switchboard, ''), coalesce(a_language, 'default'),
			coalesce(a_timezone, 99), coalesce(a_logo, ''), coalesce(a_skin, ''),
			coalesce(a_options, ''), coalesce(a_advocate, 0))
		RETURNING site_id INTO id;
	ELSE
		UPDATE site s SET site_name = coalesce(a_name, s.site_name),
			site_status = coalesce(a_status, s.site_status), address = coalesce(a_address, s.address),
			address2 = coalesce(a_address2, s.address2), address3 = coalesce(a_address3, s.address3),
			post_code = coalesce(a_post_code, s.post_code),
			switchboard = coalesce(a_switchboard, s.switchboard),
			site_language = coalesce(a_language, s.site_language),
			site_timezone = coalesce(a_timezone, s.site_timezone), site_logo = coalesce(a_logo, s.site_logo),
			site_skin = coalesce(a_skin, s.site_skin), site_options = coalesce(a_options, s.site_options),
			default_advocate = coalesce(a_advocate, s.default_advocate)
		WHERE s.site_id = a_site AND s.client_id = a_client
		RETURNING site_id INTO id;
	END IF;
	RETURN coalesce(id, 0);
END
$$;

-- sds_insert_site / _factory / _supporting_org and their updates: one site of each type.
DO $$
DECLARE
	kind record;
	fields constant text := '"SITE_NAME" varchar DEFAULT NULL, "SITE_STATUS" varchar DEFAULT NULL,
		"ADDRESS" varchar DEFAULT NULL, "ADDRESS2" varchar DEFAULT NULL, "ADDRESS3" varchar DEFAULT NULL,
		"POST_CODE" varchar DEFAULT NULL, "SWITCHBOARD" varchar DEFAULT NULL,
		"SITE_LANGUAGE" varchar DEFAULT NULL, "SITE_TIMEZONE" integer DEFAULT NULL,
		"SITE_LOGO" varchar DEFAULT NULL, "SITE_SKIN" varchar DEFAULT NULL,
		"SITE_OPTIONS" varchar DEFAULT NULL, "DEFAULT_ADVOCATE" integer DEFAULT NULL';
	login constant text := '"LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer,
		"LOGIN_PERSON_ID" integer, "USERAUTH" varchar';
	save constant text := '"SITE_NAME", "SITE_STATUS", "ADDRESS", "ADDRESS2", "ADDRESS3", "POST_CODE",
		"SWITCHBOARD", "SITE_LANGUAGE", "SITE_TIMEZONE", "SITE_LOGO", "SITE_SKIN", "SITE_OPTIONS",
		"DEFAULT_ADVOCATE")';
BEGIN
	FOR kind IN SELECT * FROM (VALUES ('site', 'CUSTOMER'), ('factory', 'MANUF'),
			('supporting_org', 'SUPP')) k(name, type) LOOP
		EXECUTE format('CREATE OR REPLACE FUNCTION sds_insert_%s(%s, "CLIENT_ID" integer, %s,
			OUT "NEW_ID" integer, OUT "ERRCODE" integer) LANGUAGE plpgsql AS $f$
			BEGIN
				"NEW_ID" := config_site_save("LOGIN_AGENT_ID", %L, "CLIENT_ID", 0, %s;
				"ERRCODE" := CASE WHEN "NEW_ID" = 0 THEN 1 ELSE 0 END;
			END $f$', kind.name, login, fields, kind.type, save);
		EXECUTE format('CREATE OR REPLACE FUNCTION sds_update_%s(%s, "CLIENT_ID" integer,
			"SPECIFIC_SITE" integer, %s, OUT "ERRCODE" integer) LANGUAGE plpgsql AS $f$
			BEGIN
				"ERRCODE" := CASE WHEN config_site_save("LOGIN_AGENT_ID", %L, "CLIENT_ID",
					"SPECIFIC_SITE", %s = 0 THEN 1 ELSE 0 END;
			END $f$', kind.name, login, fields, kind.type, save);
	END LOOP;
END
$$;

---------------------------------------------------------------------------------------------------
-- Service elements

DROP TYPE IF EXISTS serv_elem_row CASCADE;
CREATE TYPE serv_elem_row AS ("SERVICE_ELEMENT_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer,
	"SERVICE_ELEMENT_NAME" varchar, "STATUS" varchar, "DESCRIPTION" text, "MEMORY" varchar,
	"OPERATING_SYSTEM" varchar);

-- Service elements of organisation CLIENT_ID (0 = any); SERVICE_ELEMENT_ID not 0 = that one.
CREATE OR REPLACE FUNCTION sds_get_serv_elems("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SERVICE_ELEMENT_ID" integer)
RETURNS SETOF serv_elem_row LANGUAGE sql STABLE AS $$
	SELECT e.service_element_id, e.client_id, e.site_id, e.service_element_name, e.status,
		e.description, e.memory, e.operating_system
	FROM service_element e JOIN client c ON c.client_id = e.client_id
	WHERE c.agent_id = "LOGIN_AGENT_ID" AND "CLIENT_ID" IN (0, e.client_id)
		AND "SERVICE_ELEMENT_ID" IN (0, e.service_element_id)
		AND (upper(coalesce("USERAUTH", '')) NOT IN ('ORG', 'SITE', 'SELF') OR e.client_id = "LOGIN_CLIENT_ID")
	ORDER BY e.service_element_name
$$;

-- The computer details of one service element.
CREATE OR REPLACE FUNCTION sds_get_comp_serv_elems("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SERVICE_ELEMENT_ID" integer)
RETURNS SETOF serv_elem_row LANGUAGE sql STABLE AS $$
	SELECT * FROM sds_get_serv_elems("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID",
		"LOGIN_PERSON_ID", "USERAUTH", "CLIENT_ID", "SERVICE_ELEMENT_ID")
	WHERE "SERVICE_ELEMENT_ID" <> 0
$$;

CREATE OR REPLACE FUNCTION sds_insert_serv_elem("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CLIENT_ID" integer,
	"SITE_ID" integer DEFAULT NULL, "SERVICE_ELEMENT_NAME" varchar DEFAULT NULL,
	"STATUS" varchar DEFAULT NULL, "DESCRIPTION" varchar DEFAULT NULL, "MEMORY" varchar DEFAULT NULL,
	"OPERATING_SYSTEM" varchar DEFAULT NULL, OUT "NEW_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO service_element (client_id, site_id, service_element_name, status, description,
		memory, operating_system)
	SELECT c.client_id, coalesce("SITE_ID", 0), coalesce("SERVICE_ELEMENT_NAME", ''),
		coalesce("STATUS", 'ENABLED'), coalesce("DESCRIPTION", ''), coalesce("MEMORY", ''),
		coalesce("OPERATING_SYSTEM", '')
	FROM client c WHERE c.client_id = "CLIENT_ID" AND c.agent_id = "LOGIN_AGENT_ID"
	RETURNING service_element_id INTO "NEW_ID";
	"NEW_ID" := coalesce("NEW_ID", 0);
	"ERRCODE" := CASE WHEN "NEW_ID" = 0 THEN 1 ELSE 0 END;
END
$$;

CREATE OR REPLACE FUNCTION sds_update_serv_elem("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CLIENT_ID" integer,
	"SERVICE_ELEMENT_ID" integer, "SITE_ID" integer DEFAULT NULL,
	"SERVICE_ELEMENT_NAME" varchar DEFAULT NULL, "STATUS" varchar DEFAULT NULL,
	"DESCRIPTION" varchar DEFAULT NULL, "MEMORY" varchar DEFAULT NULL,
	"OPERATING_SYSTEM" varchar DEFAULT NULL, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE service_element e SET site_id = coalesce("SITE_ID", e.site_id),
		service_element_name = coalesce("SERVICE_ELEMENT_NAME", e.service_element_name),
		status = coalesce("STATUS", e.status), description = coalesce("DESCRIPTION", e.description),
		memory = coalesce("MEMORY", e.memory),
		operating_system = coalesce("OPERATING_SYSTEM", e.operating_system)
	FROM client c
	WHERE c.client_id = e.client_id AND c.agent_id = "LOGIN_AGENT_ID"
		AND e.service_element_id = "SERVICE_ELEMENT_ID" AND e.client_id = "CLIENT_ID";
	"ERRCODE" := 0;
END
$$;

---------------------------------------------------------------------------------------------------
-- Support contracts

DROP TYPE IF EXISTS contract_row CASCADE;
CREATE TYPE contract_row AS ("CONTRACT_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer,
	"CONTRACT_NAME" varchar, "DESCRIPTION" text, "STATUS" varchar);

-- Contracts of the login's agent for organisation SELECTED_CLIENT and site SPECIFIC_SITE (0 = any;
-- contracts not tied to an organisation are listed for every one).
CREATE OR REPLACE FUNCTION sds_get_contracts("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"SELECTED_CLIENT" integer, "SPECIFIC_SITE" integer)
RETURNS SETOF contract_row LANGUAGE sql STABLE AS $$
	SELECT contract_id, client_id, site_id, contract_name, description, status FROM contract
	WHERE agent_id = "LOGIN_AGENT_ID" AND ("SELECTED_CLIENT" = 0 OR client_id IN (0, "SELECTED_CLIENT"))
		AND ("SPECIFIC_SITE" = 0 OR site_id IN (0, "SPECIFIC_SITE"))
	ORDER BY contract_name
$$;

CREATE OR REPLACE FUNCTION sds_get_contract("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "SPECIFIC_CONTRACT" integer)
RETURNS SETOF contract_row LANGUAGE sql STABLE AS $$
	SELECT contract_id, client_id, site_id, contract_name, description, status FROM contract
	WHERE agent_id = "LOGIN_AGENT_ID" AND contract_id = "SPECIFIC_CONTRACT"
$$;

CREATE OR REPLACE FUNCTION sds_insert_contract("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer DEFAULT NULL, "SITE_ID" integer DEFAULT NULL,
	"CONTRACT_NAME" varchar DEFAULT NULL, "DESCRIPTION" varchar DEFAULT NULL,
	"STATUS" varchar DEFAULT NULL, OUT "NEW_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO contract (agent_id, client_id, site_id, contract_name, description, status)
	VALUES ("LOGIN_AGENT_ID", coalesce("CLIENT_ID", 0), coalesce("SITE_ID", 0),
		coalesce("CONTRACT_NAME", ''), coalesce("DESCRIPTION", ''), coalesce("STATUS", 'ENABLED'))
	RETURNING contract_id INTO "NEW_ID";
	"ERRCODE" := 0;
END
$$;

CREATE OR REPLACE FUNCTION sds_update_contract("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "SPECIFIC_CONTRACT" integer,
	"CLIENT_ID" integer DEFAULT NULL, "SITE_ID" integer DEFAULT NULL,
	"CONTRACT_NAME" varchar DEFAULT NULL, "DESCRIPTION" varchar DEFAULT NULL,
	"STATUS" varchar DEFAULT NULL, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE contract t SET client_id = coalesce("CLIENT_ID", t.client_id),
		site_id = coalesce("SITE_ID", t.site_id), contract_name = coalesce("CONTRACT_NAME", t.contract_name),
		description = coalesce("DESCRIPTION", t.description), status = coalesce("STATUS", t.status)
	WHERE t.contract_id = "SPECIFIC_CONTRACT" AND t.agent_id = "LOGIN_AGENT_ID";
	"ERRCODE" := 0;
END
$$;
