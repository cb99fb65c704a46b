CREATE TABLE IF NOT EXISTS notification (id serial PRIMARY KEY, application_id uuid, user_id text, message text,
    created_date timestamp DEFAULT now(), is_sent boolean DEFAULT false);
