-- jobs for INPS Vision practices
SELECT 1;
