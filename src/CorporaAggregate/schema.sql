create table categories (id int, depth int);
create table categories_tribe_top3 (categoryid int);
create table categories_tokens_real_wide (categoryid int);
