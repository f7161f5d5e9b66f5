-- The example's library STUDY: one small dataset, SURVEY.
-- SEX uses the character user format $SEXF., AGE the numeric format AGEGRP. with ranges,
-- VISITDT is a SAS date (days since 1 January 1960) shown with DATE9.; WEIGHT has one missing value.
create table survey (
  ID num, NAME char(8), SEX char(1), AGE num, WEIGHT num, VISITDT num
);
insert into survey values
  (1, 'Alice', 'F', 34, 61.5, 22650),
  (2, 'Bob',   'M', 17, 70.2, 22660),
  (3, 'Carol', 'F', 71, 58.0, 22671),
  (4, 'Dan',   'M', 45, 82.4, 22690),
  (5, 'Erin',  'F', 29, null, 22701),
  (6, 'Frank', 'M', 66, 90.1, 22715),
  (7, 'Grace', 'F', 15, 49.3, 22730),
  (8, 'Hanna', 'F', 52, 77.0, 22741);
