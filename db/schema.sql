-- Schema of the editor's database (MariaDB / MySQL), as the row classes of src/DataSql read and
-- write it. Each table's columns are in the order of its class's Fill method, so that
-- "SELECT *" and the explicit column lists the client sends give the same field order.
--
-- The client sends every value double-quoted (numbers included), writes NULL for unset ids
-- (DataSql.Convert.IntToString(0)), escapes with backslashes and uses "||" as OR. The server
-- stand-in (stubs/server) therefore runs each session with sql_mode = '' (no STRICT_*,
-- ANSI_QUOTES, PIPES_AS_CONCAT or NO_BACKSLASH_ESCAPES). Every non-id column is nullable.
--
-- Loaded into an empty database by stubs/server/services.sh.

SET NAMES utf8mb4;
SET SESSION sql_mode = '';

-- ---------------------------------------------------------------------------------------------
-- user (DataSql/User.cs): id, display_name, user_nicename, user_login, user_pass, user_email,
-- user_status, user_url. user_pass holds SHA2(password, 256) in hex. user_status 0 = no editor.
CREATE TABLE `user` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `display_name` VARCHAR(250) NULL,
    `user_nicename` VARCHAR(50) NULL,
    `user_login` VARCHAR(60) NULL,
    `user_pass` VARCHAR(255) NULL,
    `user_email` VARCHAR(100) NULL,
    `user_status` INT NULL DEFAULT 0,
    `user_url` VARCHAR(100) NULL,
    PRIMARY KEY (`id`),
    UNIQUE KEY `user_login` (`user_login`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- library (DataSql/Library.cs): id, path ("<userId>_<login>"), id_User.
-- Library 1 is the shared default library (files under <files root>/Default).
CREATE TABLE `library` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `path` VARCHAR(255) NULL,
    `id_User` INT NULL,
    PRIMARY KEY (`id`),
    KEY `id_User` (`id_User`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- typemedia (DataSql/MediaType.cs): id, name (eMediaType name).
CREATE TABLE `typemedia` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `name` VARCHAR(32) NULL,
    PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- media (DataSql/Media.cs): id, name, description, URL, URLThumb, options, id_Category,
-- id_TypeMedia, id_Library.
CREATE TABLE `media` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `name` VARCHAR(255) NULL,
    `description` TEXT NULL,
    `URL` VARCHAR(1024) NULL,
    `URLThumb` VARCHAR(1024) NULL,
    `options` TEXT NULL,
    `id_Category` INT NULL,
    `id_TypeMedia` INT NULL,
    `id_Library` INT NULL,
    PRIMARY KEY (`id`),
    KEY `id_Library` (`id_Library`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- project (DataSql/Project.cs): id, name, id_Space, private, isPublish, key_access, id_User,
-- id_Media, isAr, id_Media_Ar, version_Editor, lastChanged. id_User 0 = template of the admin.
CREATE TABLE `project` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `name` VARCHAR(255) NULL,
    `id_Space` INT NULL,
    `private` TINYINT NULL DEFAULT 0,
    `isPublish` TINYINT NULL DEFAULT 0,
    `key_access` VARCHAR(255) NULL,
    `id_User` INT NULL,
    `id_Media` INT NULL,
    `isAr` TINYINT NULL DEFAULT 0,
    `id_Media_Ar` INT NULL,
    `version_Editor` VARCHAR(32) NULL,
    `lastChanged` DATETIME NULL,
    PRIMARY KEY (`id`),
    KEY `id_User` (`id_User`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- space (DataSql/Space.cs): id, name, rotX, rotY, rotZ, id_Media, id_Sound, options,
-- id_SpaceOnEnded, duration, id_Project, id_Media_Ar, fov, lastChanged.
CREATE TABLE `space` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `name` VARCHAR(255) NULL,
    `rotX` INT NULL DEFAULT 0,
    `rotY` INT NULL DEFAULT 0,
    `rotZ` INT NULL DEFAULT 0,
    `id_Media` INT NULL,
    `id_Sound` INT NULL,
    `options` TEXT NULL,
    `id_SpaceOnEnded` INT NULL,
    `duration` INT NULL DEFAULT 0,
    `id_Project` INT NULL,
    `id_Media_Ar` INT NULL,
    `fov` INT NULL DEFAULT 60,
    `lastChanged` DATETIME NULL,
    PRIMARY KEY (`id`),
    KEY `id_Project` (`id_Project`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- hotspot (DataSql/Hotspot.cs): id, name, posX, posY, posZ, rotX, rotY, rotZ, width, height,
-- text, fontSize, fontColor, fontName, fontAlignement, layer, videoAutoplay, videoLoop, id_Space,
-- id_Media, id_Media_Ar, actions, visible, scaleX, scaleY, scaleZ, lastChanged, isText.
-- Positions and scales are DOUBLE so that the client's float text comes back unchanged;
-- lastChanged keeps milliseconds (the client writes "yyyy-MM-dd HH:mm:ss.fff").
CREATE TABLE `hotspot` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `name` VARCHAR(255) NULL,
    `posX` DOUBLE NULL DEFAULT 0,
    `posY` DOUBLE NULL DEFAULT 0,
    `posZ` DOUBLE NULL DEFAULT 0,
    `rotX` INT NULL DEFAULT 0,
    `rotY` INT NULL DEFAULT 0,
    `rotZ` INT NULL DEFAULT 0,
    `width` INT NULL DEFAULT 0,
    `height` INT NULL DEFAULT 0,
    `text` TEXT NULL,
    `fontSize` INT NULL DEFAULT 0,
    `fontColor` VARCHAR(16) NULL,
    `fontName` VARCHAR(64) NULL,
    `fontAlignement` VARCHAR(16) NULL,
    `layer` INT NULL DEFAULT 0,
    `videoAutoplay` TINYINT NULL DEFAULT 1,
    `videoLoop` TINYINT NULL DEFAULT 1,
    `id_Space` INT NULL,
    `id_Media` INT NULL,
    `id_Media_Ar` INT NULL,
    `actions` TEXT NULL,
    `visible` TINYINT NULL DEFAULT 1,
    `scaleX` DOUBLE NULL DEFAULT 1,
    `scaleY` DOUBLE NULL DEFAULT 1,
    `scaleZ` DOUBLE NULL DEFAULT 1,
    `lastChanged` DATETIME(3) NULL,
    `isText` TINYINT NULL DEFAULT 0,
    PRIMARY KEY (`id`),
    KEY `id_Space` (`id_Space`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- userState (DataSql/UserState.cs): id, guid, id_User, currentAction, lastUpdated.
-- The name is camel case, as every request spells it (table names are case-sensitive on Linux).
CREATE TABLE `userState` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `guid` VARCHAR(64) NULL,
    `id_User` INT NULL,
    `currentAction` TEXT NULL,
    `lastUpdated` DATETIME NULL,
    PRIMARY KEY (`id`),
    KEY `id_User` (`id_User`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- category (DataSql/Category.cs): id, name, id_User.
CREATE TABLE `category` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `name` VARCHAR(255) NULL,
    `id_User` INT NULL,
    PRIMARY KEY (`id`),
    KEY `id_User` (`id_User`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- quizz (DataSql/Quizz.cs): id, titre, question, information, id_SpaceOnEnded, id_Project.
CREATE TABLE `quizz` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `titre` VARCHAR(255) NULL,
    `question` TEXT NULL,
    `information` TEXT NULL,
    `id_SpaceOnEnded` INT NULL,
    `id_Project` INT NULL,
    PRIMARY KEY (`id`),
    KEY `id_Project` (`id_Project`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- quizz_reponses (DataSql/QuizzResponse.cs): id, id_Quizz, reponse, correct, id_Project.
CREATE TABLE `quizz_reponses` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `id_Quizz` INT NULL,
    `reponse` TEXT NULL,
    `correct` TINYINT NULL DEFAULT 0,
    `id_Project` INT NULL,
    PRIMARY KEY (`id`),
    KEY `id_Quizz` (`id_Quizz`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- user_quizz_results (DbManager.NewUserResult, insert only): user_id, quizz_id, result.
CREATE TABLE `user_quizz_results` (
    `id` INT NOT NULL AUTO_INCREMENT,
    `user_id` INT NULL,
    `quizz_id` INT NULL,
    `result` TINYINT NULL DEFAULT 0,
    PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------------------------------------
-- Deleting a project or a space: the client deletes only the project row (DeleteProject) or the
-- space rows (DeleteSpace, ClearProject) and leaves the rest to the database. Triggers (not
-- foreign keys, so that inserts stay as lenient as the client expects) remove the children.
CREATE TRIGGER `project_delete_spaces` AFTER DELETE ON `project`
    FOR EACH ROW DELETE FROM `space` WHERE `space`.`id_Project` = OLD.`id`;
CREATE TRIGGER `space_delete_hotspots` AFTER DELETE ON `space`
    FOR EACH ROW DELETE FROM `hotspot` WHERE `hotspot`.`id_Space` = OLD.`id`;

-- ---------------------------------------------------------------------------------------------
-- Seed rows.

-- Media types: ids 1..6 as numbered in DataSql/eMediaType.cs.
INSERT INTO `typemedia` (`id`, `name`) VALUES
    (1, 'IMAGE'), (2, 'IMAGE360'), (3, 'VIDEO'), (4, 'VIDEO360'), (5, 'AUDIO'), (6, 'AR');

-- Default library, shared by every user. It belongs to nobody (id_User NULL), so that the admin
-- (id 0) gets a library row of its own at its first sign-in.
INSERT INTO `library` (`id`, `path`, `id_User`) VALUES (1, 'Default', NULL);

-- Default-library media (files in db/Default, served from <files root>/Default/<URL>).
-- Name = file name without extension, URL = bare file name.
-- Spot.png: default hotspot icon (DataManager.GetDefaultHotspot).
-- BGBlack.png: default project background, 2:1 (DataManager.GetIdBgByDefault).
-- 319 / 321: Prev / Next arrows of gallery projects (DataManager.SaveNewProjectGalery*).
INSERT INTO `media` (`id`, `name`, `description`, `URL`, `URLThumb`, `options`, `id_Category`, `id_TypeMedia`, `id_Library`) VALUES
    (1, 'Spot', '', 'Spot.png', '', '', NULL, 1, 1),
    (2, 'BGBlack', '', 'BGBlack.png', '', '', NULL, 2, 1),
    (3, 'Info', '', 'Info.png', '', '', NULL, 1, 1),
    (4, 'BGWhite', '', 'BGWhite.png', '', '', NULL, 2, 1),
    (319, 'Prev', '', 'Prev.png', '', '', NULL, 1, 1),
    (321, 'Next', '', 'Next.png', '', '', NULL, 1, 1);

-- Users. The admin has id 0 (the client's admin mode); inserting 0 into an AUTO_INCREMENT
-- column needs NO_AUTO_VALUE_ON_ZERO. Passwords: admin / admin-pass, user / user-pass.
SET SESSION sql_mode = 'NO_AUTO_VALUE_ON_ZERO';
INSERT INTO `user` (`id`, `display_name`, `user_nicename`, `user_login`, `user_pass`, `user_email`, `user_status`, `user_url`) VALUES
    (0, 'Admin', 'admin', 'admin', SHA2('admin-pass', 256), 'admin@example.test', 1, '');
SET SESSION sql_mode = '';
INSERT INTO `user` (`id`, `display_name`, `user_nicename`, `user_login`, `user_pass`, `user_email`, `user_status`, `user_url`) VALUES
    (2, 'User', 'user', 'user', SHA2('user-pass', 256), 'user@example.test', 1, '');
