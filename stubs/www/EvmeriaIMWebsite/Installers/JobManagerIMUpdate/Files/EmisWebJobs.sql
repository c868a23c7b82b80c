-- jobs for EMIS Web practices
SELECT 2;
