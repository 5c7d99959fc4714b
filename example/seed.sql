-- a school with its principal, and the names an enquiry sheet may use
INSERT INTO MS01_Client (TID, ClientName, MicCode) VALUES ('example-school', '示例学校', 'C0001');
INSERT INTO MS05_Organization (TID, ClientID, OrgName) VALUES ('example-org', 'example-school', '校长');
INSERT INTO MS03_ContactPerson (TID, ClientID, UserName, RealName, OrganizationID)
  VALUES ('example-principal', 'example-school', 'principal', '王校长', 'example-org');
INSERT INTO MS47_Channel (ClientID, ChannelName) VALUES ('example-school', '地推'), ('example-school', '网络');
INSERT INTO MS20_Course (TID, ClientID, CourseName) VALUES ('example-en', 'example-school', '英语'), ('example-ma', 'example-school', '数学');
INSERT INTO MS00_Dictionary (TID, DictType, `Key`, `Value`, sort) VALUES
  ('ct-1', 'ConsultType', 1, '来电', 1), ('ct-2', 'ConsultType', 2, '到访', 2),
  ('il-1', 'IntentionLevel', 1, '低', 1), ('il-2', 'IntentionLevel', 2, '中', 2), ('il-3', 'IntentionLevel', 3, '高', 3);
