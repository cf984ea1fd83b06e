CREATE TABLE Site (site_id nvarchar(36) NOT NULL PRIMARY KEY, site_name nvarchar(255), site_path nvarchar(260), local_map_image_path nvarchar(260), online_ind bit, favorite_ind bit, online_last_pos_latitude float, online_last_pos_longitude float, online_zoom_level int);
CREATE TABLE Location (location_id nvarchar(36) NOT NULL PRIMARY KEY, site_id nvarchar(36), location_name nvarchar(255), local_x smallint, local_y smallint);
CREATE TABLE Image (image_id nvarchar(36) NOT NULL PRIMARY KEY, location_id nvarchar(36), image_name nvarchar(260), image_date datetime, file_date datetime);
CREATE TABLE Image_Keyword (image_keyword_id nvarchar(36) NOT NULL PRIMARY KEY, image_id nvarchar(36), keyword_name nvarchar(50));
CREATE TABLE Image_Keyword_Chosen_Value (image_keyword_id nvarchar(36) NOT NULL PRIMARY KEY, chosen_value nvarchar(255));
CREATE TABLE User_Pref (user_name nvarchar(50) NOT NULL, pref_name nvarchar(50) NOT NULL, pref_value nvarchar(4000), PRIMARY KEY (user_name, pref_name));
