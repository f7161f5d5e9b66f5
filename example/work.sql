-- The work tables that the task reads, as they stand on the server for the active dataset STUDY.SURVEY.
create table _tablemetadata (
  memname char(32), memlabel char(256), crdateTXT char(20), modateTXT char(20),
  nobsTXT char(20), nvarTXT char(20), encoding char(40), engine char(8)
);
insert into _tablemetadata values
  ('SURVEY', 'Example health survey', '05JAN2022:09:30:00', '05FEB2022:14:10:00', '8', '6',
   'utf-8  Unicode (UTF-8)', 'V9');

create table _columnMetadata (
  libname char(8), memname char(32), memtype char(8), name char(32), type char(4), length num,
  npos num, varnum num, label char(256), format char(49), informat char(49), idxusage char(9),
  sortedby num, xtype char(12), "notnull" char(3), precision num, scale num, transcode char(3),
  fmtName char(32), xname char(32), xlabel char(256), represents char(32),
  formatDescription char(200), uFmtName char(32), hasRange num, ConstraintNote char(200),
  fmtKey char(40), fmtlevels num, NLevels num, UnformattedValues num, infmtKey char(40),
  infmtType char(1)
);
insert into _columnMetadata values
  ('STUDY', 'SURVEY', 'DATA', 'ID', 'num', 8, 0, 1, 'Respondent number', '', '', 'NONE',
   0, 'num', 'no', 0, 0, 'no', '', 'ID', 'Respondent number', '',
   '', '', 0, '', '', 0, 8, 0, '', ''),
  ('STUDY', 'SURVEY', 'DATA', 'NAME', 'char', 8, 32, 2, 'First name', '', '', 'NONE',
   0, 'char', 'no', 0, 0, 'yes', '', 'NAME', 'First name', '',
   '', '', 0, '', '', 0, 8, 0, '', ''),
  ('STUDY', 'SURVEY', 'DATA', 'SEX', 'char', 1, 40, 3, 'Sex', '$SEXF.', '', 'NONE',
   0, 'char', 'no', 0, 0, 'yes', 'SEXF', 'SEX', 'Sex', '',
   'User format $SEXF: sex codes', 'SEXF', 0, '', 'SEXF_C', 2, 2, 0, '', ''),
  ('STUDY', 'SURVEY', 'DATA', 'AGE', 'num', 8, 8, 4, 'Age in years', 'AGEGRP.', '', 'NONE',
   0, 'num', 'no', 0, 0, 'no', 'AGEGRP', 'AGE', 'Age in years', '',
   'User format AGEGRP: age groups by ranges', 'AGEGRP', 1, '', 'AGEGRP_N', 3, 8, 0, '', ''),
  ('STUDY', 'SURVEY', 'DATA', 'WEIGHT', 'num', 8, 16, 5, 'Weight in kg', '', '', 'NONE',
   0, 'num', 'no', 0, 0, 'no', '', 'WEIGHT', 'Weight in kg', '',
   '', '', 0, '', '', 0, 7, 0, '', ''),
  ('STUDY', 'SURVEY', 'DATA', 'VISITDT', 'num', 8, 24, 6, 'Date of visit', 'DATE9.', 'DATE9.', 'NONE',
   0, 'num', 'no', 0, 0, 'no', 'DATE', 'VISITDT', 'Date of visit', 'Date',
   'Date as ddMONyyyy', '', 0, '', '', 0, 8, 0, '', '');

create table _MyFormats (
  fmtname char(32), start char(16), end char(16), label char(40), type char(1), hasRange num,
  sexcl char(1), eexcl char(1), hlo char(11), fmtKey char(40)
);
insert into _MyFormats values
  ('SEXF', 'F', 'F', 'Female', 'C', 0, 'N', 'N', '', 'SEXF_C'),
  ('SEXF', 'M', 'M', 'Male', 'C', 0, 'N', 'N', '', 'SEXF_C'),
  ('AGEGRP', 'LOW', '18', 'Minor', 'N', 1, 'N', 'Y', 'L', 'AGEGRP_N'),
  ('AGEGRP', '18', '65', 'Adult', 'N', 1, 'N', 'Y', '', 'AGEGRP_N'),
  ('AGEGRP', '65', 'HIGH', 'Senior', 'N', 1, 'N', 'N', 'H', 'AGEGRP_N');

create table _UniqueLabels (fmtKey char(40), label char(40));
insert into _UniqueLabels values
  ('AGEGRP_N', 'Minor'), ('AGEGRP_N', 'Adult'), ('AGEGRP_N', 'Senior'),
  ('SEXF_C', 'Female'), ('SEXF_C', 'Male');
