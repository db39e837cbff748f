-- Test rows for a database made from stubs/scatdb-schema.sql.
INSERT INTO tblOpDivisions VALUES ('OD1', 'LAJF1', 'Jefferson 1'), ('OD2', 'ALMO2', 'Mobile 2');
INSERT INTO tblLookup_SegmentStatus VALUES (1, 'Pre-Inspection', 'Pre-inspection'), (2, 'NFT', 'No further treatment'), (3, 'STR Active', 'STR active');
INSERT INTO tblAdmin_Segment_Treatment_Stage VALUES (1, 'Stage I'), (3, 'Stage III'), (4, 'Stage 4');
INSERT INTO tblSegment VALUES
  ('S1', 'OD1', '001', 1000.0, '', '', 0, '', '2010-06-01 00:00:00', 'OK'),
  ('S2', 'OD1', '002', 500.0, '', '', 0, '', '2010-06-01 00:00:00', 'OK'),
  ('S3', 'OD2', '010', 800.0, '', '', 1, '', '2010-06-01 00:00:00', 'OK'),
  ('S4', 'OD1', '003', 400.0, '', '', 0, '', '2010-06-01 00:00:00', 'OK'),
  ('S9', 'ODX', '099', 100.0, '', '', 0, '', '2010-06-01 00:00:00', 'OK');
INSERT INTO tblSegmentComments VALUES
  ('S1', 'second comment', '2010-06-02 00:00:00'),
  ('S1', 'first comment', '2010-06-01 00:00:00'),
  ('S99', 'orphan comment', '2010-06-01 00:00:00');
INSERT INTO tblSegmentStatus VALUES
  ('SS1', 'S1', 3, 3, 'STR', '2010-06-10 00:00:00', 0),
  ('SS2', 'S2', 9, 3, 'Survey', '2010-06-05 00:00:00', 0);
INSERT INTO tblSegmentSTR VALUES ('S1', 'STR1'), ('S2', 'STR1');
INSERT INTO tblLookup_Segment_Treatment VALUES (1, 'STR'), (2, 'NFT');
INSERT INTO tblSurvey VALUES
  ('SV1', 'S1', 'Team A', 'debris seen', '', '', '', '2010-06-01 09:00:00', 1000.0, 1, 3, '', 3, 0, '2010-06-02 00:00:00', 'Ground', '2010-06-01 00:00:00', 'OK'),
  ('SV2', 'S1', 'Team B', '', '', '', '', '2010-06-05 10:00:00', 1000.0, 1, 3, '', 3, 0, NULL, 'Ground', '2010-06-05 00:00:00', 'OK'),
  ('SV3', 'S2', 'Team A', '', '', '', '', '2010-06-05 11:00:00', 500.0, 2, 3, '', 2, 0, NULL, 'Ground', '2010-06-05 00:00:00', 'OK'),
  ('SVM', 'S2', 'MM Team', '', '', '', '', '2010-06-06 08:00:00', 500.0, 2, 4, '', 2, 1, NULL, 'Ground', '2010-06-06 00:00:00', 'OK'),
  ('SV4', 'S4', 'Team C', '', '', '', '', '2010-06-03 09:00:00', 400.0, 1, 3, '', 3, 0, NULL, 'Ground', '2010-06-03 00:00:00', 'OK'),
  ('SV5', 'S4', 'Team C', '', '', '', '', '2010-06-04 09:00:00', 400.0, 1, 3, '', 3, 0, NULL, 'PIST', '2010-06-04 00:00:00', 'OK'),
  ('SVX', 'S99', 'Lost', '', '', '', '', '2010-06-06 08:00:00', 10.0, 7, 3, '', 0, 0, NULL, 'Ground', '2010-06-06 00:00:00', 'OK');
INSERT INTO tblZone (Zone_ID, Survey_ID, Zone_name, Zone_Lat, Zone_Lon, Zone_End_Lat, Zone_End_Lon, Z_tidal_Zone, Primary_Zone, Cleanup_Concern,
  Zone_length, zone_width, HeightOfOilOnPlants, PercentOverlap, Zone_Comment, Zone_ESI_shor_type, Debris, OiledDebris, Surface_Oil_Distribution,
  SO_Thickness, SO_Character, SO_Categorization, TB_weathered, TB_weathered1, TB_weathered2, TB_weathered3) VALUES
  ('Z1', 'SV1', 'A', 29.1, -90.1, 29.2, -90.2, 'UI', 1, 1, 400.0, 2.0, 0, 0, 'rig debris', '10A', 1, 0, 50, 'CV', 'TC', 'Heavy', '', '', '', ''),
  ('Z2', 'SV1', 'B', 29.2, -90.2, 29.3, -90.3, 'UI', 0, 0, 600.0, 2.0, 0, 0, '', '10A', 0, 0, 0, '', '', 'NOO', '', '', '', ''),
  ('Z3', 'SV2', 'A', 29.1, -90.1, 29.2, -90.2, 'UI', 1, 0, 300.0, 2.0, 0, 0, '', '10A', 0, 0, 10, 'ST', 'TC', 'Light', '', '', '', ''),
  ('Z4', 'SV2', 'B', 29.2, -90.2, 29.3, -90.3, 'UI', 0, 0, 200.0, 2.0, 0, 0, '', '10A', 0, 0, 1, '', 'TB', 'Light TB Oiling', 'weathered', '', '', ''),
  ('Z5', 'SV2', 'C', 29.3, -90.3, 29.4, -90.4, 'UI', 0, 0, 500.0, 2.0, 0, 0, '', '10A', 0, 0, 0, '', '', 'NOO', '', '', '', ''),
  ('Z6', 'SV3', 'A', 29.5, -90.5, 29.6, -90.6, 'UI', 1, 0, 500.0, 2.0, 0, 0, '', '3A', 0, 0, 0, '', '', 'NOO', '', '', '', ''),
  ('Z7', 'SV4', 'A', 29.7, -90.7, 29.8, -90.8, 'UI', 1, 0, 300.0, 2.0, 0, 0, '', '4', 0, 0, 20, 'CT', 'TC', 'Moderate', '', '', '', ''),
  ('ZM1', 'SVM', 'A', 29.5, -90.5, 29.6, -90.6, 'UI', 1, 0, 100.0, 2.0, 0, 0, 'monitoring', '3A', 0, 0, 5, 'FL', 'TC', 'Very Light', '', '', '', ''),
  ('ZX', 'SVNONE', 'A', 0, 0, 0, 0, '', 0, 0, 10.0, 1.0, 0, 0, '', '', 0, 0, 0, '', '', 'NOO', '', '', '', '');
INSERT INTO tblTrench VALUES ('T1', 'SV3', 'T1', 'WP1', 30.0, 5.0, 10.0, 'C', 'OP', 'Light', 'MI');
INSERT INTO tblPeople VALUES ('P1', 'ORG', 'Smith', 'John', '', ''), ('P2', 'ORG', 'Doe', 'Jane', '', '');
INSERT INTO tblLink_survey_people VALUES ('L1', 'SV1', 'P1'), ('L2', 'SV2', 'P1'), ('L3', 'SV3', 'P2'), ('L4', 'SVM', 'P2'), ('L5', 'SV1', 'P404');
INSERT INTO tblLink_seg_ESI VALUES ('S1', '10A'), ('S2', '3A');
INSERT INTO tblSTR (STR_ID, STR_Number, STR_LocalName, Segment_ID, SegmentName, STRStatus, STR_Treatment_Stage_ID, STR_GenerateDate, STR_ActiveDate,
  Segment_ID_Last, SegmentName_Last, Survey_ID, Length, Date_survey, PrimaryShoreline, SecondaryShoreline, STR_TT_Surface, STR_TT_SubSurface,
  STR_TT_Submerged, STR_TT_Manual, STR_TT_Mechanical, CleanupRec, StagingRec, EcologicalRec, CulturalRec, SafetyRec, SegMap, Sketch, SCATForm,
  OtherDescription, Location, Comments, PreparedBy, DeliveredTo, Amount_Collected, Amount_Collected_Units) VALUES
  ('STR1', 'STR-1', 'Grand Isle', 'S1', '001', 'Active', 3, '2010-06-07 00:00:00', '2010-06-08 00:00:00', 'S1', '001', 'SV2', '1000',
   '2010-06-05 00:00:00', '10A', '', 1, 0, 0, 1, 0, 'manual', '', '', '', '', 1, 0, 1, '', 'Grand Isle', 'tar & mousse; raked', 'Smith', 'Doe', 2.5, 'bags');
