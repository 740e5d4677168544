#!/usr/bin/env python3
"""Writes the stand-in machine's registry: the HKLM values that a real machine's device setup
and the vendor's installer would hold for the stand-in drive of drive.h. Mono keeps HKLM as
folders under $MONO_REGISTRY_PATH (default /etc/mono/registry)/LocalMachine, one a key, names
lower-cased, with the values in values.xml. Values already there are kept."""
import base64, os
import xml.etree.ElementTree as ET

LETTER, VID, PID, INSTANCE = "E", 0x1A2B, 0x3C4D, "5&1f2e3d4c&0"  # as in drive.h
DEVICE = "CdRom&Ven_Stand-in&Prod_USB_DVD"

root = os.path.join(os.environ.get("MONO_REGISTRY_PATH") or "/etc/mono/registry", "LocalMachine")


def put(key, values):
    folder = os.path.join(root, *key.lower().split("\\"))
    os.makedirs(folder, exist_ok=True)
    path = os.path.join(folder, "values.xml")
    tree = ET.parse(path).getroot() if os.path.exists(path) else ET.Element("values")
    for name, (kind, text) in values.items():
        for old in [v for v in tree if v.get("name") == name]:
            tree.remove(old)
        ET.SubElement(tree, "value", name=name, type=kind).text = text
    ET.ElementTree(tree).write(path)


# The drive's USB Enum key with one instance subkey, found by CDControl from GetCDID's ids.
put("SYSTEM\\CurrentControlSet\\Enum\\USB\\Vid_%04x&Pid_%04x\\%s" % (VID, PID, INSTANCE), {})
# The drive letter's MountedDevices value names that instance, UTF-16 and '#'-separated.
link = "\\??\\USBSTOR#%s#%s&0#{53f5630d-b6bf-11d0-94f2-00a0c91efb8b}" % (DEVICE, INSTANCE)
put("SYSTEM\\MountedDevices",
    {"\\DosDevices\\%s:" % LETTER: ("bytearray", base64.b64encode(link.encode("utf-16-le")).decode())})
# What the vendor's installer stores, read by Setting.
put("Software\\Sony Corporation\\SonyPowerCfg",
    {"SPMEnable": ("int", "1"), "DevCdrom": ("string", "USBSTOR\\%s\\%s&0" % (DEVICE, INSTANCE))})
