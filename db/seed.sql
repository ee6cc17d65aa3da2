-- Mirodor seed for MariaDB: only the rows the jobs need. Load after db/schema.sql.
--
-- Two small warehouses, as the Task handlers name them: devices 1xxxx are warehouse 1
-- (code M2C), 2xxxx warehouse 2 (code M2A). A pallet's type is the first three characters of
-- its barcode (BarcodeInterpreter): M2C/M1G in warehouse 1, M2A/M2G in warehouse 2; the
-- empty-pallet materials are goods 5 (code M2C) and 9 (code M2A).
--
-- T_WH_CELL holds storage cells (CELL_TYPE Cell), stations (Station, CELL_ID = device number)
-- and area caches (Cache, CELL_ID = AREA_ID = device number). Storage cells: laneways 1 and 2
-- (warehouse 1, area 100001) and 3 (warehouse 2, area 200001); in each laneway row 1 is
-- double-deep (CELL_DEEP 1 near, 2 far: the near cell blocks the far cell of the same row,
-- column and tier) and row 2 single-deep, columns 1-2, tier 1. CELL_ID = laneway*1000 +
-- row*100 + column*10 + deep, e.g. 1112 is the far cell behind 1111.
SET NAMES utf8mb4;

-- Warehouse

INSERT INTO T_WH_WAREHOUSE (WAREHOUSE_ID, WAREHOUSE_CODE, WAREHOUSE_NAME, WAREHOUSE_FLAG) VALUES
(1, 'M2C', '一号库', 1),
(2, 'M2A', '二号库', 1);

INSERT INTO T_WH_AREA (AREA_ID, WAREHOUSE_ID, AREA_CODE, AREA_NAME, AREA_TYPE, AREA_FLAG) VALUES
(100001, 1, 'ASRS1', '一号立体库', 'ASRS', 1),
(110000, 1, 'EMPTY1', '一号库空托盘区', 'Station', 1),
(200001, 2, 'ASRS2', '二号立体库', 'ASRS', 1),
(210000, 2, 'EMPTY2', '二号库空托盘区', 'Station', 1),
(270002, 2, 'L6-2', '六楼平面库东二壁库', 'Flat', 1),
(300000, 2, 'AGV', 'AGV接驳区', 'Station', 1);

INSERT INTO T_WH_CELL (CELL_ID, WAREHOUSE_ID, AREA_ID, CELL_TYPE, CELL_NAME, CELL_CODE, CELL_LANEWAY, CELL_ROW, CELL_COLUMN, CELL_TIER, CELL_DEEP, CELL_SPEC, CELL_PALLET, CELL_GROUP, CELL_IN, CELL_OUT) VALUES
(1111, 1, 100001, 'Cell', '01-01-01-01-1', '010101011', 1, 1, 1, 1, 1, 1, NULL, NULL, 1, 1),
(1112, 1, 100001, 'Cell', '01-01-01-01-2', '010101012', 1, 1, 1, 1, 2, 1, NULL, NULL, 1, 1),
(1121, 1, 100001, 'Cell', '01-01-02-01-1', '010102011', 1, 1, 2, 1, 1, 1, NULL, NULL, 1, 1),
(1122, 1, 100001, 'Cell', '01-01-02-01-2', '010102012', 1, 1, 2, 1, 2, 1, NULL, NULL, 1, 1),
(1211, 1, 100001, 'Cell', '01-02-01-01-1', '010201011', 1, 2, 1, 1, 1, 1, NULL, NULL, 1, 1),
(1221, 1, 100001, 'Cell', '01-02-02-01-1', '010202011', 1, 2, 2, 1, 1, 1, NULL, NULL, 1, 1),
(2111, 1, 100001, 'Cell', '02-01-01-01-1', '020101011', 2, 1, 1, 1, 1, 1, NULL, NULL, 1, 1),
(2112, 1, 100001, 'Cell', '02-01-01-01-2', '020101012', 2, 1, 1, 1, 2, 1, NULL, NULL, 1, 1),
(2121, 1, 100001, 'Cell', '02-01-02-01-1', '020102011', 2, 1, 2, 1, 1, 1, NULL, NULL, 1, 1),
(2122, 1, 100001, 'Cell', '02-01-02-01-2', '020102012', 2, 1, 2, 1, 2, 1, NULL, NULL, 1, 1),
(2211, 1, 100001, 'Cell', '02-02-01-01-1', '020201011', 2, 2, 1, 1, 1, 1, NULL, NULL, 1, 1),
(2221, 1, 100001, 'Cell', '02-02-02-01-1', '020202011', 2, 2, 2, 1, 1, 1, NULL, NULL, 1, 1),
(3111, 2, 200001, 'Cell', '03-01-01-01-1', '030101011', 3, 1, 1, 1, 1, 1, NULL, NULL, 1, 1),
(3112, 2, 200001, 'Cell', '03-01-01-01-2', '030101012', 3, 1, 1, 1, 2, 1, NULL, NULL, 1, 1),
(3121, 2, 200001, 'Cell', '03-01-02-01-1', '030102011', 3, 1, 2, 1, 1, 1, NULL, NULL, 1, 1),
(3122, 2, 200001, 'Cell', '03-01-02-01-2', '030102012', 3, 1, 2, 1, 2, 1, NULL, NULL, 1, 1),
(3211, 2, 200001, 'Cell', '03-02-01-01-1', '030201011', 3, 2, 1, 1, 1, 1, NULL, NULL, 1, 1),
(3221, 2, 200001, 'Cell', '03-02-02-01-1', '030202011', 3, 2, 2, 1, 1, 1, NULL, NULL, 1, 1);

-- Stations: CELL_ID and CELL_CODE are the device number. Caches: CELL_ID = AREA_ID; group Trans
-- means the real station is the one the Outfeed/Bypass paths give for the cell or start. An out
-- station's group is the CELL_ID of its transit place (CELL_TYPE Transit, 900000 + device), where
-- the pallet's stock stands from the WCS's move report (function 3) until the task completes.
INSERT INTO T_WH_CELL (CELL_ID, WAREHOUSE_ID, AREA_ID, CELL_TYPE, CELL_NAME, CELL_CODE, CELL_SPEC, CELL_PALLET, CELL_GROUP, CELL_IN, CELL_OUT) VALUES
(12201, 1, 100001, 'Station', '一号库入库口', '12201', NULL, 'M2C,M1G', NULL, 1, 0),
(12226, 1, 110000, 'Station', '一号库空托盘回流口', '12226', NULL, 'M2C', NULL, 1, 0),
(12123, 1, 110000, 'Station', '一号库空托盘出库口', '12123', NULL, 'M2C,M1G', '912123', 0, 1),
(22201, 2, 200001, 'Station', '二号库入库口', '22201', NULL, 'M2A,M2G', NULL, 1, 0),
(22226, 2, 210000, 'Station', '二号库空托盘回流口', '22226', NULL, 'M2A', NULL, 1, 0),
(22123, 2, 210000, 'Station', '二号库空托盘出库口', '22123', NULL, 'M2A,M2G', '922123', 0, 1),
(22017, 2, 270002, 'Station', 'AGV出库口', '22017', NULL, 'M2A,M2G', '922017', 0, 1),
(29101, 2, 300000, 'Station', 'AGV接驳口', '29101', NULL, 'M2A,M2G', '929101', 1, 1),
(110000, 1, 110000, 'Cache', '一号库空托盘缓存', '110000', NULL, 'M2C,M1G', 'Trans', 0, 1),
(210000, 2, 210000, 'Cache', '二号库空托盘缓存', '210000', NULL, 'M2A,M2G', 'Trans', 0, 1),
(270002, 2, 270002, 'Cache', 'L6-2缓存', '270002', NULL, 'M2A,M2G', 'Trans', 0, 1),
(912123, 1, 110000, 'Transit', '一号库空托盘出库口中转位', 'T12123', NULL, NULL, NULL, 0, 0),
(922123, 2, 210000, 'Transit', '二号库空托盘出库口中转位', 'T22123', NULL, NULL, NULL, 0, 0),
(922017, 2, 270002, 'Transit', 'AGV出库口中转位', 'T22017', NULL, NULL, NULL, 0, 0),
(929101, 2, 300000, 'Transit', 'AGV接驳口中转位', 'T29101', NULL, NULL, NULL, 0, 0);

-- Paths: Infeed station -> laneway (PATH_ORDER: preference), Outfeed laneway -> station,
-- Bypass station -> station.
INSERT INTO T_WH_PATH (WAREHOUSE_ID, PATH_TYPE, START_ID, END_ID, CELL_LANEWAY, PATH_ORDER) VALUES
(1, 'Infeed', 12201, NULL, 1, 1),
(1, 'Infeed', 12201, NULL, 2, 2),
(1, 'Infeed', 12226, NULL, 1, 1),
(1, 'Infeed', 12226, NULL, 2, 2),
(2, 'Infeed', 22201, NULL, 3, 1),
(2, 'Infeed', 22226, NULL, 3, 1),
(2, 'Infeed', 29101, NULL, 3, 1),
(1, 'Outfeed', NULL, 12123, 1, 1),
(1, 'Outfeed', NULL, 12123, 2, 1),
(2, 'Outfeed', NULL, 22123, 3, 1),
(2, 'Outfeed', NULL, 22017, 3, 1),
(1, 'Bypass', 12226, 12123, NULL, 1),
(2, 'Bypass', 22226, 22123, NULL, 1),
(2, 'Bypass', 22201, 29101, NULL, 1);

INSERT INTO T_WH_EMERGENCY (STATION_CODE, STATION_NAME, STATION_MODEL, STATION_STATUS, STATION_INOUT) VALUES
('12201', '一号库入库口', '1', '0', 'in'),
('12123', '一号库空托盘出库口', '1', '0', 'out'),
('22201', '二号库入库口', '1', '0', 'in'),
('22123', '二号库空托盘出库口', '1', '0', 'out');

-- Material

INSERT INTO T_GOODS_CLASS (CLASS_ID, CLASS_PARENT_ID, CLASS_CODE, CLASS_NAME, CLASS_ORDER, CLASS_FLAG) VALUES
(2, 0, 'RAW', '原材料', 1, 1),
(5, 0, 'PALLET', '空托盘', 2, 1);

INSERT INTO T_GOODS_MAIN (GOODS_ID, CLASS_ID, TYPE_ID, GOODS_CODE, GOODS_NAME, GOODS_UNIT, GOODS_FLAG) VALUES
(1, 2, 'RAW', 'RM0001', '原材料一', 'EA', 1),
(5, 5, 'PALLET', 'M2C', '一号库空托盘', '个', 1),
(9, 5, 'PALLET', 'M2A', '二号库空托盘', '个', 1);

-- Identity

INSERT INTO T_SYS_USER (USER_ID, USER_NAME, USER_ACCOUNT, USER_PASSWORD, USER_FLAG) VALUES
(1, '管理员', 'admin', 'admin', 1);
INSERT INTO T_SYS_ROLE (ROLE_ID, ROLE_NAME, ROLE_REMARK, ROLE_FLAG) VALUES
(1, '管理员', '全部菜单', 1);
INSERT INTO T_SYS_USER_ROLE (USER_ID, ROLE_ID) VALUES (1, 1);
INSERT INTO T_SYS_MENU (MENU_ID, MENU_PARENT_ID, MENU_CODE, MENU_NAME, MENU_PATH, MENU_ICON, MENU_ORDER, MENU_FLAG) VALUES
(1, 0, 'warehouse', '仓储作业', NULL, 'box', 1, 1),
(2, 1, 'task', '任务', '/task', NULL, 1, 1),
(3, 1, 'stock', '库存', '/stock', NULL, 2, 1);
INSERT INTO T_SYS_ROLE_MENU (ROLE_ID, MENU_ID) VALUES (1, 1), (1, 2), (1, 3);

-- Basic

INSERT INTO T_SYS_ITEM (ITEM_ID, ITEM_CODE, ITEM_NAME) VALUES
(1, 'goodsAgeStatus', '物料库龄状态');
INSERT INTO T_SYS_ITEM_LIST (ITEM_ID, ITEM_LIST_CODE, ITEM_LIST_NAME, ITEM_LIST_ORDER) VALUES
(1, '1', '正常', 1),
(1, '2', '超期', 2);

-- Order

INSERT INTO T_PLAN_TYPE (TYPE_ID, TYPE_CODE, TYPE_NAME, TYPE_NO, TYPE_MENU, TYPE_FLAG) VALUES
(1, 'OUT', '出库单', '["CK"]', '{}', 1);
INSERT INTO T_PLAN_FLOW (FLOW_ID, FLOW_NAME, FLOW_FLAG) VALUES
(1, '出库流程', 1);
INSERT INTO T_PLAN_FLOW_NODE (NODE_ID, FLOW_ID, NODE_NAME, NODE_TYPE, NODE_ENTER, NODE_ALIVE, NODE_DETAIL, NODE_DESIGN) VALUES
(1, 1, '新建', 'start', NULL, NULL, '{"1":[["edit","goto"],["cancel"]]}', '{"X":100,"Y":100}'),
(2, 1, '出库', 'task', NULL, NULL, '{"1":[["outbound"],["finish"]]}', '{"X":300,"Y":100}');
INSERT INTO T_PLAN_FLOW_PATH (PATH_ID, FLOW_ID, PATH_SOURCE, PATH_TARGET, PATH_ANCHORS, PATH_LABEL) VALUES
(1, 1, 1, 2, '[]', '提交');

-- App

INSERT INTO T_SYS_PARAM (PARAM_CODE, PARAM_NAME, PARAM_VALUE) VALUES
('boardtime', '看板换班时间', '3:00:00');

-- WCS
-- The empty-pallet supply stations the WCS reports: full and synced. The WCS (or whoever plays it)
-- sets STATION_ISFULL to 0 when one runs empty, and the next poll asks for an empty pallet there.
INSERT INTO T_IO_STATION (STATION_WAREHOUSE, DEVICE_CODE, STATION_ISFULL, SYNC_ISFULL) VALUES
('1', '12123', 1, 1),
('2', '22123', 1, 1);
