-- First data: the primary agent (100), its support organisation and site, and one system
-- administrator (username admin, password admin). Ids 1 are the ones the code assumes.
INSERT INTO agent (agent_id, agent_name, agent_description)
	VALUES (100, 'Helpdesk', 'Helpdesk') ON CONFLICT DO NOTHING;
INSERT INTO client (client_id, agent_id, client_name, type)
	VALUES (1, 100, 'Support Organisation', 'SUPP') ON CONFLICT DO NOTHING;
INSERT INTO site (site_id, client_id, site_type, site_name)
	VALUES (1, 1, 'SUPP', 'Support Desk') ON CONFLICT DO NOTHING;
INSERT INTO person (person_id, client_id, site_id, username, password, forenames, last_name,
		access_level_domain_code, profile_domain_code, person_type_domain_code)
	VALUES (1, 1, 1, 'admin', 'admin', 'System', 'Administrator', 'SYSADM', 'ALL', 'SUPP')
	ON CONFLICT DO NOTHING;
SELECT setval('client_client_id_seq', (SELECT max(client_id) FROM client));
SELECT setval('site_site_id_seq', (SELECT max(site_id) FROM site));
SELECT setval('person_person_id_seq', (SELECT max(person_id) FROM person));
