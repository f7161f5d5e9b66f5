-- The rows of SASHELP.VMACRO that the task reads: the server's automatic macro variables.
create table vmacro (scope char(32), name char(32), offset num, value char(200));
insert into vmacro values
  ('AUTOMATIC', 'SYSVER', 0, '9.4'),
  ('AUTOMATIC', 'SYSVLONG', 0, '9.04.01M7P080520'),
  ('AUTOMATIC', 'SYSVLONG4', 0, '9.04.01M7P08052020'),
  ('AUTOMATIC', 'SYSSCP', 0, 'LIN X64');
