-- One function per stored procedure the C# code calls. Npgsql calls them as
-- SELECT * FROM name("ARG" := value, ...), so the arguments carry the exact (quoted) names the
-- callers add, and the results carry the column names the callers read. Procedures run as
-- non-query return their output values, ERRCODE last, as OUT arguments.
-- Procedures built with a login first take LOGIN_AGENT_ID, LOGIN_CLIENT_ID, LOGIN_SITE_ID,
-- LOGIN_PERSON_ID and USERAUTH.

-- Row types for results that share a name with an argument.
DROP TYPE IF EXISTS system_parameter_row CASCADE;
CREATE TYPE system_parameter_row AS ("PARAMETER_NAME" varchar, "PARAMETER_VALUE" text,
	"AGENT_ID" varchar, "CLIENT_ID" varchar, "SITE_ID" varchar);

DROP TYPE IF EXISTS login_details_row CASCADE;
CREATE TYPE login_details_row AS ("FULL_NAME" text, "USERNAME" varchar, "PASSWORD" varchar,
	"ACCESS_LEVEL_DOMAIN_CODE" varchar, "PROFILE_DOMAIN_CODE" varchar, "USE_LANGUAGE" varchar,
	"TIMEZONE_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer, "PERSON_ID" integer,
	"CLIENT_TIMEZONE" integer, "SITE_TIMEZONE" integer, "E_MAIL_ADDRESS" varchar,
	"CLIENT_NAME" varchar, "SITE_NAME" varchar, "CLIENT_LANGUAGE" varchar, "SITE_LANGUAGE" varchar,
	"CLIENT_LOGO" text, "CLIENT_SKIN" varchar, "SITE_LOGO" text, "SITE_SKIN" varchar,
	"USER_SKIN" varchar, "USER_OPTIONS" text, "CLIENT_OPTIONS" text, "SITE_OPTIONS" text,
	"PERSON_TYPE_DOMAIN_CODE" varchar);

DROP TYPE IF EXISTS notice_row CASCADE;
CREATE TYPE notice_row AS ("NOTE_ID" integer, "Message" text, "DATE_TIME_EXPIRES" timestamp,
	"CLIENT_ID" integer, "SITE_ID" integer, "OPTIONS" varchar, "TYPE" varchar);

-- Parameters of one agent/client/site scope (0 = all) whose name starts with PARAMETER_NAME,
-- in any letter case ('SP_' settings, 'KEY' licence keys).
CREATE OR REPLACE FUNCTION sds_get_system_parameters("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "AGENT_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer,
	"PARAMETER_NAME" varchar)
RETURNS SETOF system_parameter_row LANGUAGE sql STABLE AS $$
	SELECT parameter_name, parameter_value, agent_id::varchar, client_id::varchar, site_id::varchar
	FROM system_parameter
	WHERE agent_id = "AGENT_ID" AND client_id = "CLIENT_ID" AND site_id = "SITE_ID"
		AND left(upper(parameter_name), length("PARAMETER_NAME")) = upper("PARAMETER_NAME")
	ORDER BY parameter_name
$$;

-- Branding and support contacts of an agent; empty strings for an unknown agent.
CREATE OR REPLACE FUNCTION sds_agent_details("selected_agent_id" integer,
	OUT "AGENT_NAME" varchar, OUT "AGENT_DESCRIPTION" varchar, OUT "AGENT_LOGO" varchar,
	OUT "AGENT_LIVERY" varchar, OUT "AGENT_MODE" varchar, OUT "SUPPORT_EMAIL" varchar,
	OUT "SUPPORT_PHONE" varchar, OUT "SUPPORT_MESSAGE" varchar, OUT "ERRCODE" integer)
LANGUAGE sql STABLE AS $$
	SELECT coalesce(max(agent_name), ''), coalesce(max(agent_description), ''),
		coalesce(max(agent_logo), ''), coalesce(max(agent_livery), ''), coalesce(max(agent_mode), ''),
		coalesce(max(support_email), ''), coalesce(max(support_phone), ''),
		coalesce(max(support_message), ''), 0
	FROM agent WHERE agent_id = "selected_agent_id"
$$;

-- RESULT is the id of the person of this agent with this username (any letter case) and
-- password whose organisation, site and account are not disabled or deleted; 0 if none.
-- Every attempt is written to the access log.
CREATE OR REPLACE FUNCTION sds_verify_login("AGENT_ID" integer, "USERNAME" varchar,
	"PASSWORD" varchar, "IP_ADDRESS" varchar, OUT "RESULT" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	SELECT p.person_id INTO "RESULT"
	FROM person p JOIN client c ON c.client_id = p.client_id JOIN site s ON s.site_id = p.site_id
	WHERE c.agent_id = "AGENT_ID" AND lower(p.username) = lower("USERNAME")
		AND p.password = "PASSWORD"
		AND p.access_status_domain_code NOT IN ('DISABLED', 'DELETED')
		AND c.status NOT IN ('DISABLED', 'DELETED') AND s.site_status NOT IN ('DISABLED', 'DELETED');
	"RESULT" := coalesce("RESULT", 0);
	INSERT INTO access_log (agent_id, person_id, username, ip_address)
		VALUES ("AGENT_ID", "RESULT", left("USERNAME", 50), coalesce(left("IP_ADDRESS", 30), ''));
	"ERRCODE" := 0;
END
$$;

-- The session details of one person of the agent, with those of its organisation and site.
CREATE OR REPLACE FUNCTION sds_get_login_details("AGENT_ID" integer, "PERSON_ID" integer)
RETURNS SETOF login_details_row LANGUAGE sql STABLE AS $$
	SELECT trim(p.forenames || ' ' || p.last_name), p.username, p.password,
		p.access_level_domain_code, p.profile_domain_code, p.use_language, p.timezone_id,
		p.client_id, p.site_id, p.person_id, c.client_timezone, s.site_timezone, p.e_mail_address,
		c.client_name, s.site_name, c.client_language, s.site_language, c.client_logo,
		c.client_skin, s.site_logo, s.site_skin, p.user_skin, p.user_options, c.client_options,
		s.site_options, p.person_type_domain_code
	FROM person p JOIN client c ON c.client_id = p.client_id JOIN site s ON s.site_id = p.site_id
	WHERE p.person_id = "PERSON_ID" AND c.agent_id = "AGENT_ID"
		AND p.access_status_domain_code NOT IN ('DISABLED', 'DELETED')
$$;

-- Notices of the login's agent: broadcasts, those of the organisation CLIENT_ID and those of
-- the site SITE_ID (0 = any). NOTICE_ID 0 lists them all; SHOW_ALL 1 includes expired ones.
CREATE OR REPLACE FUNCTION sds_get_notices("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "NOTICE_ID" integer, "SHOW_ALL" integer)
RETURNS SETOF notice_row LANGUAGE sql STABLE AS $$
	SELECT note_id, message, date_time_expires, client_id, site_id, options, type
	FROM sticky_notes
	WHERE agent_id = "LOGIN_AGENT_ID" AND "NOTICE_ID" IN (0, note_id)
		AND ("SHOW_ALL" = 1 OR date_time_expires > now())
		AND (type = 'BCAST' OR (type = 'ORG' AND "CLIENT_ID" IN (0, client_id))
			OR (type = 'SITE' AND "SITE_ID" IN (0, site_id)))
	ORDER BY date_time_created DESC
$$;
