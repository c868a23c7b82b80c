"""JobManagerIMUpdate's jobs, run as its users run it: each class runs the built program once in a temporary
folder that stands for the practice PC's C: drive, with http_proxy pointing at stubs/server.py, and its tests
read what came back: the log, the reports file, the downloaded files and the exit code."""
import getpass
import os
import shutil
import socket
import subprocess
import sys
import tempfile
import time
import unittest

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
EXE = os.path.join(ROOT, "src", "bin", "Debug", "net48", "JobManagerIMUpdate.exe")
LOG = os.path.join(ROOT, "src", "bin", "Debug", "net48\\JobManagerIMUpdate.log")
SERVER = os.path.join(ROOT, "stubs", "server.py")
WWW = os.path.join(ROOT, "stubs", "www")
FILES = os.path.join(WWW, "EvmeriaIMWebsite", "Installers", "JobManagerIMUpdate", "Files")
EDT = "C:\\Program Files (x86)\\Selvoto\\EDT"
EVMERIA_INI = "C:\\EvmeriaShared\\SelvoTo\\Evmeria.ini"
AP_UTILITY_INI = "C:\\EvmeriaShared\\SelvoTo\\ApUtilityConfig.ini"
LMI = "/usr/share\\LogMeIn Rescue Applet\\LMIR"   # CommonApplicationData is /usr/share under Mono
REGULATOR = "Evmeria.Orpheus.Service.Regulator"
PRACTICE = {EVMERIA_INI: "Practice Code=a12345\r\n", AP_UTILITY_INI: "ClinicalSystemsID=28\r\n"}


def remove(path):
    if os.path.isdir(path):
        shutil.rmtree(path)
    elif os.path.exists(path):
        os.remove(path)


def stop(process):
    try:
        process.terminate()
        process.wait(10)
    except subprocess.TimeoutExpired:
        process.kill()
        process.wait()
    if process.stdout:
        process.stdout.close()


def setUpModule():
    """Without a display, one Xvfb serves all the runs."""
    global DISPLAY
    DISPLAY = os.environ.get("DISPLAY")
    if not DISPLAY:
        xvfb = subprocess.Popen(["Xvfb", "-displayfd", "1", "-nolisten", "tcp"], stdout=subprocess.PIPE,
                                stderr=subprocess.DEVNULL, text=True)
        unittest.addModuleCleanup(stop, xvfb)
        DISPLAY = ":" + xvfb.stdout.readline().strip()


def read_log():
    with open(LOG, encoding="utf-8", errors="replace") as f:
        return f.read()


class Run(unittest.TestCase):
    """Runs the program once for the class, with what its attributes lay out."""
    args = ["/retries=0"]
    files = {}          # run-folder names: their text, or None for a folder
    versions = None     # the website's version list, where not the stand-in's own
    listed = ""         # more <file> entries for the website's JobManagerConfig.xml
    processes = ()      # names of stand-in processes (copies of /bin/sleep)
    lmi = {}            # LogMeIn Rescue session folders: number: session.log text for a locked one, None for another

    @classmethod
    def setUpClass(cls):
        cls.dir = tempfile.mkdtemp()
        cls.addClassCleanup(shutil.rmtree, cls.dir)
        cls.run_dir, cls.www = os.path.join(cls.dir, "run"), os.path.join(cls.dir, "www")
        cls.reports, cls.requests = os.path.join(cls.dir, "reports.txt"), os.path.join(cls.dir, "requests.log")
        os.mkdir(cls.run_dir)
        shutil.copytree(WWW, cls.www)
        if cls.versions is not None:
            with open(os.path.join(cls.www, "EvmeriaIMWebsite", "Installers", "EvmeriaIMUpdateVersions.txt"), "w") as f:
                f.write(cls.versions)
        if cls.listed:
            config = os.path.join(cls.www, "EvmeriaIMWebsite", "Installers", "JobManagerIMUpdate", "JobManagerConfig.xml")
            with open(config) as f:
                xml = f.read()
            with open(config, "w") as f:
                f.write(xml.replace("</downloadFiles>", cls.listed + "</downloadFiles>"))
        for name, text in dict({EDT: None}, **cls.files).items():
            if text is None:
                os.mkdir(os.path.join(cls.run_dir, name))
            else:
                with open(os.path.join(cls.run_dir, name), "w") as f:
                    f.write(text)
        cls.started = {}
        for name in cls.processes:
            shutil.copy("/bin/sleep", os.path.join(cls.dir, name))
            cls.started[name] = subprocess.Popen([os.path.join(cls.dir, name), "600"])
            cls.addClassCleanup(stop, cls.started[name])
        for number, session_log in cls.lmi.items():
            folder = LMI + number + ".tmp"
            for path in (folder, folder + number, folder + "\\session.log"):
                cls.addClassCleanup(remove, path)
            os.mkdir(folder)
            if session_log is not None:   # a locked folder: on Windows its rename fails, here its target exists
                os.mkdir(folder + number)
                with open(folder + "\\session.log", "w") as f:
                    f.write(session_log)
        if os.path.exists(LOG):
            os.remove(LOG)
        cls.go()
        cls.log = read_log()

    @classmethod
    def go(cls):
        cls.program = cls.start(cls.stub(0))
        cls.output = cls.program.communicate(timeout=600)[0]

    @classmethod
    def stub(cls, port):
        with open(cls.requests, "a") as requests:
            server = subprocess.Popen([sys.executable, SERVER, str(port), cls.www, cls.reports],
                                      stdout=subprocess.PIPE, stderr=requests, text=True)
        cls.addClassCleanup(stop, server)
        return int(server.stdout.readline())

    @classmethod
    def start(cls, port):
        env = dict(os.environ, http_proxy="http://127.0.0.1:%d" % port, DISPLAY=DISPLAY)
        program = subprocess.Popen(["mono", EXE] + cls.args, cwd=cls.run_dir, env=env, stdout=subprocess.PIPE,
                                   stderr=subprocess.STDOUT, text=True)
        cls.addClassCleanup(stop, program)
        return program

    @classmethod
    def wait_for(cls, text, seconds=300):
        end = time.time() + seconds
        while time.time() < end and cls.program.poll() is None:
            if os.path.exists(LOG) and text in read_log():
                return
            time.sleep(0.5)

    def report(self):
        with open(self.reports, encoding="utf-8") as f:
            return [line.rstrip("\n").split("\t") for line in f]

    def downloaded(self, name):
        path = os.path.join(self.run_dir, EDT, name)
        with open(path, "rb") as got, open(os.path.join(FILES, name), "rb") as served:
            self.assertEqual(got.read(), served.read(), name)


class SilentRunTest(Run):
    """A practice PC as installed: ini files, the regulator and the A3 client running, LogMeIn sessions."""
    files = PRACTICE
    processes = (REGULATOR, "A3DataClient")
    lmi = {"0001": None, "0002": "[Session]\r\nTechnicianID=10842799\r\n"}

    def test_silent_run_does_all_steps_and_exits(self):
        self.assertEqual(self.program.returncode, 0, self.output)
        self.assertNotIn("Exception", self.output)
        self.assertTrue(self.log.splitlines()[0].endswith(" - Log started"))
        complete = self.log.index("COMPLETE!: Overall result = FAILED check log")
        self.assertIn("ERRORS listed above are as follows", self.log[complete:])
        self.assertIn("***FAILED*** ERROR SQL_IM1_Evmeria_SourceManager_Configuration_Run", self.log[complete:])

    def test_practice_code_from_evmeria_ini_upper_cased(self):
        self.assertIn("getNatCode: Obtained from " + EVMERIA_INI, self.log)
        self.assertIn("NatCode: A12345\n", self.log)

    def test_clinical_system_from_ap_utility_config(self):
        self.assertIn("ClinSysID: Obtained from " + AP_UTILITY_INI, self.log)
        self.assertIn("ClinSysID: 28\n", self.log)

    def test_machine_facts_and_lmi_technician(self):
        self.assertIn("UserName: " + getpass.getuser() + "\n", self.log)
        self.assertRegex(self.log, r"machineName: \S+\n")
        self.assertRegex(self.log, r"ranAsAdmin: (True|False)\n")
        self.assertIn("LMI ID: ALEX REED\n", self.log)
        self.assertTrue(os.path.isdir(LMI + "0001.tmp0001"))
        self.assertFalse(os.path.exists(LMI + "0001.tmp"))

    def test_listed_live_version_passes(self):
        self.assertIn("Version running: 1.0.0.0\n", self.log)
        self.assertIn("checkVersion: SUCCESS\n", self.log)

    def test_downloads_the_files_for_its_clinical_system(self):
        self.downloaded("JobManager.settings")
        self.downloaded("VisionJobs.sql")
        self.assertFalse(os.path.exists(os.path.join(self.run_dir, EDT, "EmisWebJobs.sql")))
        self.assertIn("Skipped EmisWebJobs.sql this system is INPS Vision (IM1) but the file is for EMIS Web", self.log)
        self.assertIn("downloadFiles: SUCCESS: Downloaded 2 files", self.log)

    def test_regulator_process_killed_when_the_service_cannot_stop(self):
        self.assertIn("StoppedService EvmeriaRegulator: Warning", self.log)
        self.assertIsNotNone(self.started[REGULATOR].poll())

    def test_sql_steps_in_order(self):
        create = self.log.index("SQL: Warning SQL_IM1_Evmeria_SourceManager_Configuration_Create")
        alter = self.log.index("SQL: ***FAILED*** ERROR SQL_IM1_Evmeria_SourceManager_Configuration_Alter")
        run = self.log.index("SQL: ***FAILED*** ERROR SQL_IM1_Evmeria_SourceManager_Configuration_Run")
        self.assertLess(create, alter)
        self.assertLess(alter, run)

    def test_a3_client_running(self):
        self.assertIn("StartService: ***FAILED*** ERROR EvmeriaRegulator", self.log)
        self.assertIn("CheckA3Status: exe Running\n", self.log)

    def test_report_reaches_the_web_service(self):
        [[nat_code, clin_sys_id, version, result, message]] = self.report()
        self.assertEqual([nat_code, clin_sys_id, version, result], ["A12345", "28", "1.0.0.0 - JobManagerIMUpdate", "false"])
        self.assertIn("checkVersion: SUCCESS | ", message)
        self.assertTrue(message.endswith("CheckA3Status: exe Running |  END."), message)
        self.assertIn("WebServiceN3 result: Recorded A12345 ClinSysID 28 result false\n", self.log)


class FallbackRunTest(Run):
    """Evmeria.ini without the practice code, no APSClient.ini or ApUtilityConfig.ini: SQSHosts.ini holds both."""
    files = {EVMERIA_INI: "[Practice]\r\n", "C:\\Windows\\SQSHosts.ini": "practice_code=c33333\r\nClinicalSystemsID=20\r\n",
             "C:\\EvmeriaShared\\SelvoTo": None}
    listed = '<file name="JobManager.settings" type="config" downloadto="C:\\EvmeriaShared\\SelvoTo" clinicalsystem="all" ' \
             'downloadfrom="http://updates.example/EvmeriaIMWebsite/Installers/JobManagerIMUpdate/Files" />\n'
    versions = "LIVE-EvmeriaIMInstaller:2.4.1.0\r\nPILOT-JobManagerIMUpdate:1.0.0.0\r\n"

    def test_practice_code_from_sqshosts(self):
        self.assertIn("getNatCode: Not found in " + EVMERIA_INI, self.log)
        self.assertIn("getNatCode: Could not obtain from C:\\Windows\\APSClient.ini - file not found", self.log)
        self.assertIn("NatCode: C33333\n", self.log)

    def test_clinical_system_from_sqshosts_picks_its_downloads(self):
        self.assertIn("ClinSysID: Obtained from C:\\Windows\\SQSHosts.ini", self.log)
        self.assertIn("ClinSysID: 20\n", self.log)
        self.downloaded("EmisWebJobs.sql")
        self.assertIn("Skipped VisionJobs.sql this system is EMIS Web but the file is for INPS Vision", self.log)
        self.assertIn("downloadFiles: SUCCESS: Downloaded 2 files", self.log)

    def test_no_download_outside_the_edt_folder(self):
        self.assertFalse(os.path.exists(os.path.join(self.run_dir, "C:\\EvmeriaShared\\SelvoTo", "JobManager.settings")))
        self.assertIn("downloadFiles: ***FAILED*** ERROR: Not downloaded JobManager.settings as C:\\EvmeriaShared\\SelvoTo "
                      "is outside C:\\Program Files (x86)\\Selvoto\\EDT", self.log)

    def test_pilot_version_passes(self):
        self.assertIn("checkVersion: SUCCESS (PILOT)\n", self.log)

    def test_a3_client_not_running(self):
        self.assertIn("CheckA3Status: NOT RUNNING\n", self.log)


class VersionNotListedRunTest(Run):
    """APSClient.ini before SQSHosts.ini, a marker folder for the clinical system, and a newer version listed."""
    files = {"C:\\Windows\\APSClient.ini": "practice_code=b22222\r\n", "C:\\Windows\\SQSHosts.ini": "practice_code=z99999\r\n",
             "C:\\EvmeriaShared\\SelvoTo\\999TPPSYSTMONE": None}
    versions = "LIVE-JobManagerIMUpdate:1.0.1.0\r\nLIVE-EvmeriaIMInstaller:2.4.1.0\r\nPILOT-JobManagerIMUpdate:1.0.2.0\r\n"

    def test_practice_code_from_apsclient(self):
        self.assertIn("getNatCode: Obtained from C:\\Windows\\APSClient.ini", self.log)
        self.assertIn("NatCode: B22222\n", self.log)

    def test_clinical_system_from_marker_folder(self):
        self.assertIn("ClinSysID: Obtained from directory", self.log)
        self.assertIn("ClinSysID: 19\n", self.log)

    def test_unlisted_version_stops_the_update(self):
        self.assertIn("checkVersion: ***FAILED*** FAILED: this is 1.0.0.0. Latest is "
                      "LIVE-JobManagerIMUpdate:1.0.1.0 PILOT-JobManagerIMUpdate:1.0.2.0 \n", self.log)
        with open(self.requests) as f:
            self.assertNotIn("JobManagerConfig.xml", f.read())
        self.assertNotIn("SQL:", self.log)
        self.assertIn("COMPLETE!", self.log)


class QaShowUiRunTest(Run):
    """/showui and /qateam on a PC with no ini files at all, the version not listed."""
    args = ["/showui", "/qateam", "/retries=0"]
    versions = "LIVE-JobManagerIMUpdate:1.0.1.0\r\n"

    @classmethod
    def go(cls):
        cls.program = cls.start(cls.stub(0))
        cls.wait_for("COMPLETE!")
        time.sleep(3)
        cls.open_after_complete = cls.program.poll() is None

    def test_window_stays_open(self):
        self.assertIn("COMPLETE!", self.log)
        self.assertTrue(self.open_after_complete)

    def test_no_practice_code_fails(self):
        self.assertIn("getNatCode: Could not obtain from C:\\Windows\\SQSHosts.ini - file not found", self.log)
        complete = self.log.index("COMPLETE!")
        self.assertIn("NatCode: ***FAILED*** unknown", self.log[:complete])
        self.assertIn("NatCode: ***FAILED*** unknown", self.log[complete:])

    def test_no_clinical_system_fails(self):
        self.assertIn("ClinSysID: Not found using directory", self.log)
        self.assertIn("ClinSysID: ***FAILED*** 0", self.log)

    def test_qa_team_goes_on_with_an_unlisted_version(self):
        self.assertIn("checkVersion: SUCCESS (QA)\n", self.log)
        self.downloaded("JobManager.settings")
        self.assertIn("downloadFiles: SUCCESS: Downloaded 1 files", self.log)


class UnreachableRunTest(Run):
    """Nothing answers at first; the stand-in starts while the report waits for its retry."""
    args = ["/retries=1"]
    files = PRACTICE

    @classmethod
    def go(cls):
        with socket.socket() as s:
            s.bind(("127.0.0.1", 0))
            port = s.getsockname()[1]
        cls.program = cls.start(port)
        cls.wait_for("WAIT: Will try to connect again in 30 seconds")
        cls.stub(port)
        cls.output = cls.program.communicate(timeout=600)[0]

    def test_unreachable_website_fails_the_version_check(self):
        self.assertRegex(self.log, r"checkVersion: \*\*\*FAILED\*\*\* FAILED: .+\n")
        self.assertNotIn("downloadFiles", self.log)

    def test_report_retried_carries_the_same_message(self):
        self.assertIn("WebServiceN3 result: ERROR: ", self.log)
        self.assertIn("WebServiceN3 result: 0 attempt(s) remaining", self.log)
        self.assertIn("WebServiceN3 result: Recorded A12345 ClinSysID 28 result false\n", self.log)
        [[nat_code, _, _, _, message]] = self.report()
        self.assertEqual(nat_code, "A12345")
        self.assertIn("checkVersion: FAILED: ", message)
        self.assertTrue(message.endswith("CheckA3Status: NOT RUNNING |  END."), message)


if __name__ == "__main__":
    unittest.main()
