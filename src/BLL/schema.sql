-- Schema of the web handlers' tables (PostgreSQL); scripts/db.sh runs it, and running it again
-- changes nothing. The user "admin" (role 1) starts with the default password 123456.

CREATE TABLE IF NOT EXISTS userinfo (
    userid varchar PRIMARY KEY,
    username varchar,
    password varchar,
    roleid int,
    logintime varchar,
    createtime varchar
);

CREATE TABLE IF NOT EXISTS roles (
    roleid serial PRIMARY KEY,
    rolename varchar
);

CREATE TABLE IF NOT EXISTS userfun (
    funid serial PRIMARY KEY,
    funname varchar,
    funno varchar,
    fatherid int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS rolefun (
    id serial PRIMARY KEY,
    roleid int,
    funid int
);

CREATE TABLE IF NOT EXISTS newsinfo (
    newsid serial PRIMARY KEY,
    newstitle varchar,
    newscontent varchar,
    classify varchar,
    newsowner varchar,
    newstime varchar
);

INSERT INTO userinfo (userid, username, password, roleid, createtime)
VALUES ('admin', 'admin', md5('123456'), 1, now()::text) ON CONFLICT DO NOTHING;
