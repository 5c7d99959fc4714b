-- DALMERO: the tables the business layer reads and writes (MariaDB).
-- Ids are varchar(36); every school-level row carries ClientID (the school) and IsDelete.

-- client schools of the platform
CREATE TABLE MS01_Client (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientName varchar(100),
  MicCode varchar(20),
  ClientType varchar(36),
  IsLeague int NOT NULL DEFAULT 0,
  ManagePersonID varchar(36),
  IsDelete int NOT NULL DEFAULT 0,
  CreateDateTime datetime
);

-- kinds of client school
CREATE TABLE MS02_ClientType (
  TID varchar(36) NOT NULL PRIMARY KEY,
  TypeName varchar(50),
  Sort int
);

-- the platform's service log of a client school (ClientID: the school served)
CREATE TABLE TS01_01_ServerLog (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  Title varchar(200),
  Content varchar(2000),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- the stages a client school has gone through
CREATE TABLE TS01_02_ClientStage (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  StageName varchar(50),
  StageDate datetime,
  Remark varchar(500),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- staff (teachers, sales, principals); queries read TID as ContactPersonId
CREATE TABLE MS03_ContactPerson (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  UserName varchar(50),
  RealName varchar(50),
  Password varchar(100),
  Pic_Url varchar(200),
  Telephone varchar(30),
  OrganizationID varchar(36),
  AccountStatus int DEFAULT 1,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- organisations (departments, positions) of a school
CREATE TABLE MS05_Organization (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  OrgName varchar(100),
  ParentID varchar(36),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- menus of the system; ParentCode is the MenuCode of the parent menu
CREATE TABLE MS06_Menu (
  TID varchar(36) NOT NULL PRIMARY KEY,
  MenuCode varchar(20),
  MenuName varchar(50),
  ParentCode varchar(20),
  MenuLevel int,
  MenuUrl varchar(200),
  Sort int,
  IsDelete int NOT NULL DEFAULT 0
);

-- the menus an organisation may use
CREATE TABLE TS05_01_OrgMenu (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  OrgID varchar(36),
  MenuID varchar(36),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- monthly salaries of the staff; LabelDate is the month (yyyy-MM)
CREATE TABLE MS07_Salary (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  PersonID varchar(36),
  LabelDate varchar(7),
  Salary decimal(12,2),
  Bonus decimal(12,2),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- WeChat accounts
CREATE TABLE MS10_WeChart_Person (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  UserName varchar(50),
  OpenID varchar(100),
  SchoolID varchar(36),
  AccType varchar(20),
  MicCode varchar(20),
  OrgPersonID varchar(36),
  OrgPersonName varchar(50),
  Password varchar(100),
  WeImgUrl varchar(300),
  WeName varchar(100),
  PhoneNo varchar(30),
  Remark varchar(100),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- students; queries read TID as StudentID
CREATE TABLE MS15_Student (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  StudentName varchar(50),
  UserName varchar(50),
  Password varchar(100),
  Photo_Url varchar(200),
  OpenID varchar(100),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- sales and market groups: GroupType is the organisation (市场/销售) the group belongs to
CREATE TABLE MS42_DepartmentGroup (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  GroupName varchar(100),
  ManagePersonID varchar(36),
  GroupType varchar(36),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE TS42_01_GroupMember (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  GroupID varchar(36),
  PersonID varchar(36),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- enquiries
CREATE TABLE MS46_SaleConsult (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  OrderNo varchar(30),
  CustomSource varchar(20),
  StudentID varchar(36),
  StudentName varchar(50),
  Sex int,
  ParentName varchar(50),
  ParentTel varchar(30),
  OldSchoolName varchar(100),
  InvitationPerson varchar(50),
  Birthday varchar(10),
  ChannelID int,
  ConsultType int,
  IntentionLevel int,
  ListCourseID varchar(200),
  ListCourseName varchar(300),
  Content varchar(1000),
  Stage varchar(50),
  LastFollowType int,
  FollowPersonID varchar(36),
  NextFollowDate datetime,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE TS46_03_FollowTypeLog (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  ConsultID varchar(36),
  FollowType int,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- system dictionaries of the consult pages: DictType ConsultType (名单来源), IntentionLevel (意向度),
-- FollowType (跟进方式), Label (标签)
CREATE TABLE MS00_Dictionary (
  TID varchar(36) NOT NULL PRIMARY KEY,
  DictType varchar(30),
  `Key` int,
  `Value` varchar(100),
  sort int
);

-- channels an enquiry comes from (渠道来源)
CREATE TABLE MS47_Channel (
  ChannelID int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ClientID varchar(36),
  ChannelName varchar(100),
  IsDelete int NOT NULL DEFAULT 0
);

-- courses a school offers
CREATE TABLE MS20_Course (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  CourseName varchar(100),
  IsDelete int NOT NULL DEFAULT 0
);

-- appointments (visits, audition classes) of enquiries
CREATE TABLE TS46_02_Appoint (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  ConsultID varchar(36),
  AppointDate datetime,
  IsArrive int,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- orders signed for enquiries
CREATE TABLE MS48_ConsultOrder (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  ConsultID varchar(36),
  OrderAmount decimal(12,2),
  PaidAmount decimal(12,2),
  OrderDate datetime,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- resources (products) a person has in a school, and their monthly orders
CREATE TABLE MS62_Person_Resources (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  PersonID varchar(36),
  ProductID varchar(36),
  PType varchar(20),
  IsRenew int,
  ThisPayDate datetime,
  NextPayDate datetime,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE MS63_SchoolOrder_InMonths (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  OrderNo varchar(30),
  ReleID varchar(36),
  OrderAmount decimal(12,2),
  IsPay int,
  PayDate datetime,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- question bank
CREATE TABLE MS71_QuestionsBank (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  ele_Mode varchar(20),
  Qs_Mode varchar(36),
  IsShowAudio int,
  IsShowImg int,
  IsShowTitle int,
  IsEnabled int,
  EN_Title varchar(1000),
  CN_Title varchar(1000),
  word_type varchar(100),
  name_type varchar(100),
  vowel_type varchar(100),
  consonant_type varchar(100),
  edition_type varchar(100),
  tense_type varchar(100),
  voice_type varchar(100),
  sentence_type varchar(100),
  theme_type varchar(100),
  scene_type varchar(100),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- questions copied into exams, with their options, line pictures and word audio
CREATE TABLE TS72_01_ExamDetail (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  ExamID varchar(36),
  OriginalQuestionID varchar(36),
  Qs_Mode varchar(36),
  Qs_Img varchar(300),
  Qs_Audio varchar(300),
  OriginalQsCode varchar(50),
  IsShowTitle int,
  IsShowImg int,
  IsShowAudio int,
  Score int,
  sort int,
  EN_Title varchar(1000),
  CN_Title varchar(1000),
  Answer varchar(200),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE TS72_02_ExamDetail_Options (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  DetailID varchar(36),
  OriginalOptionID varchar(36),
  OptionText varchar(500),
  OptionImg varchar(300),
  OptionAudio varchar(300),
  Code varchar(10),
  sort int,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE TS72_03_ExamDetail_LineImgs (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  DetailID varchar(36),
  OriginalImgID varchar(36),
  ImgType varchar(10),
  ImgUrl varchar(300),
  sort int,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE TS72_04_ExamDetail_WordAudio (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  DetailID varchar(36),
  AudioUrl varchar(300),
  sort int,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- question-bank dictionaries (TypeCode Q001 版本, Q002 场景, Q003 词类, Q005 分类, Q006 句式,
-- Q007 时态, Q008 语态, Q009 主题, Q010 元音, Q011 辅音); ParentID is empty at the top level
CREATE TABLE MS69_QsCommonType (
  TID varchar(36) NOT NULL PRIMARY KEY,
  TypeCode varchar(10),
  ParentID varchar(36),
  `Key` varchar(50),
  `Value` varchar(100),
  sort int,
  IsDelete int NOT NULL DEFAULT 0
);

-- question modes (题型); ParentID is empty at the top level
CREATE TABLE MS70_QuestionMode (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ParentID varchar(36),
  ModeName varchar(50),
  sort int,
  IsDelete int NOT NULL DEFAULT 0
);

-- classes, their course and class types, and the students in each class
CREATE TABLE MS20_Class (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  ClassNo int,
  ClassName varchar(100),
  CourseTypeID varchar(36),
  ClassTypeID varchar(36),
  TeacherID varchar(36),
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE MS21_CourseType (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  TypeName varchar(100),
  Sort int,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE MS22_ClassType (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  TypeName varchar(100),
  Sort int,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE TS20_01_ClassStudent (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  ClassID varchar(36),
  StudentID varchar(36),
  IsDelete int NOT NULL DEFAULT 0
);

-- notices: NoticeType 1 system (platform, all schools), 2 school; who has seen which
CREATE TABLE MS30_Notice (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  NoticeType int,
  Title varchar(200),
  Content varchar(4000),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE TS30_01_NoticeSee (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  NoticeID varchar(36),
  CreatePersonID varchar(36),
  IsDelete int NOT NULL DEFAULT 0
);

-- community posts (PostType 1..3) and their notes; a reply's ParentID is the note it answers
CREATE TABLE MS35_Community (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  PostType varchar(20),
  MainContent varchar(4000),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE TS35_01_CommunityNote (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  CommunityID varchar(36),
  ParentID varchar(36),
  MainContent varchar(4000),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- likes of records (RType: the kind of record) and shares of records (RecordTableName)
CREATE TABLE MS36_Laud (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  RecordID varchar(36),
  RType varchar(50),
  CreatePersonID varchar(36),
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE MS37_Share (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  RecordID varchar(36),
  RecordTableName varchar(50),
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- weekly tests (templates, common ones by type) and a person's level records
-- (evaluation type, star level, class, quick note and image)
CREATE TABLE MS80_Activity (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  ActName varchar(100),
  ActType varchar(20),
  Content varchar(4000),
  IsTemplate int NOT NULL DEFAULT 0,
  IsCommon int NOT NULL DEFAULT 0,
  CreatePersonID varchar(36),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE TS80_01_WA_Level (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  ActivityID varchar(36),
  PersonID varchar(36),
  AType int,
  Level int,
  ClassNo int,
  Content varchar(4000),
  ImgUrl varchar(300),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);

-- costs: types (numbered by TypeNo, which details and models name as CostType), models, details
CREATE TABLE MS90_CostType (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  TypeNo int,
  TypeName varchar(100),
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE MS91_CostModel (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  ModelName varchar(100),
  CostType int,
  Amount decimal(12,2),
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE TS90_01_CostDetail (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  CostType int,
  Amount decimal(12,2),
  CostDate date,
  Remark varchar(500),
  IsDelete int NOT NULL DEFAULT 0
);

-- score settings (SetType 'system': the platform's, for all schools) and students' cashed scores
CREATE TABLE MS95_ScoreSet (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  SetType varchar(20),
  SetName varchar(100),
  Score int,
  IsDelete int NOT NULL DEFAULT 0
);

CREATE TABLE MS96_ScoreCash (
  TID varchar(36) NOT NULL PRIMARY KEY,
  ClientID varchar(36),
  StudentID varchar(36),
  Score int,
  Remark varchar(200),
  CreateDateTime datetime,
  IsDelete int NOT NULL DEFAULT 0
);
