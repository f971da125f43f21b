#!/usr/bin/env python3
"""Makes Resources/Resource.designer.cs from the app's resources with Debian's aapt (packages aapt and
android-framework-res). aapt wants lower-case file names, so the resources are copied lower-cased for
it and the names the code uses (the file names as they stand here) are mapped back."""
import os, re, shutil, subprocess, sys, tempfile

HERE = os.path.dirname(os.path.abspath(__file__))
PROJECT = os.path.dirname(HERE)
FRAMEWORK = "/usr/share/android-framework-res/framework-res.apk"
KINDS = {"anim": "Animation", "attr": "Attribute", "drawable": "Drawable", "id": "Id",
         "layout": "Layout", "string": "String", "style": "Style"}

def main():
    work = tempfile.mkdtemp()
    try:
        names = {}
        for folder in sorted(os.listdir(HERE)):
            source = os.path.join(HERE, folder)
            if not os.path.isdir(source):
                continue
            os.makedirs(os.path.join(work, "res", folder))
            for name in os.listdir(source):
                stem = os.path.splitext(name)[0]
                names[(folder, stem.lower())] = stem
                shutil.copy(os.path.join(source, name), os.path.join(work, "res", folder, name.lower()))
        subprocess.run(["aapt", "package", "-f", "-m", "-J", work, "-S", os.path.join(work, "res"),
                        "-M", os.path.join(PROJECT, "Properties", "AndroidManifest.xml"), "-I", FRAMEWORK], check=True)
        r_java = next(os.path.join(d, f) for d, _, fs in os.walk(work) for f in fs if f == "R.java")
        classes, kind = {}, None
        for line in open(r_java):
            start = re.search(r"public static final class (\w+)", line)
            if start:
                kind = start.group(1)
                continue
            field = re.search(r"public static final int (\w+)=(0x[0-9a-f]+);", line)
            if field and kind in KINDS:
                name = names.get((kind, field.group(1)), field.group(1))
                classes.setdefault(KINDS[kind], []).append((name, int(field.group(2), 16)))
    finally:
        shutil.rmtree(work)
    out = ["#pragma warning disable 1591", "// Made by Resources/make_designer.py from aapt's R.java: do not edit.", "",
           '[assembly: global::Android.Runtime.ResourceDesignerAttribute("TelvaRio.Droid.Resource", IsApplication=true)]', "",
           "namespace TelvaRio.Droid", "{",
           '\t[System.CodeDom.Compiler.GeneratedCodeAttribute("make_designer.py", "1.0.0.0")]',
           "\tpublic partial class Resource", "\t{", "\t\tstatic Resource()", "\t\t{",
           "\t\t\tglobal::Android.Runtime.ResourceIdManager.UpdateIdValues();", "\t\t}"]
    for cls in sorted(classes):
        out += ["\t\t", "\t\tpublic partial class %s" % cls, "\t\t{"]
        for name, value in sorted(classes[cls]):
            out += ["\t\t\t", "\t\t\t// aapt resource value: 0x%x" % value, "\t\t\tpublic const int %s = %d;" % (name, value)]
        out += ["\t\t\t", "\t\t\tprivate %s()" % cls, "\t\t\t{", "\t\t\t}", "\t\t}"]
    out += ["\t}", "}", "#pragma warning restore 1591", ""]
    with open(os.path.join(HERE, "Resource.designer.cs"), "w") as f:
        f.write("\n".join(out))

if __name__ == "__main__":
    sys.exit(main())
