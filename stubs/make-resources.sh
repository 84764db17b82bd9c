#!/usr/bin/env bash
# Stands in for the Xamarin.Android build step that compiles the app's Android resources and
# writes Resources/Resource.designer.cs.
#
# Runs Debian's aapt (packages `aapt` and `android-framework-res`; this script installs nothing)
# over WelveVo.Droid/Resources and WelveVo.Droid/Properties/AndroidManifest.xml, then turns
# the R.java it makes into WelveVo.Droid/Resources/Resource.designer.cs
# (namespace WelveVo.Droid, class Resource with Layout, Id, String, ... constants).
#
# Like Xamarin, resource files may keep mixed-case names (Resources/layout/AssetDetailFragment.xml):
# aapt only accepts [a-z0-9_.] file names, so the files are copied to a temporary folder under
# lower-case names, @layout/@menu/@drawable/@mipmap/@anim/@xml references are lower-cased there,
# and the designer uses the original file names again.
#
# Usage: stubs/make-resources.sh   (from anywhere; paths are taken from this file's location)
# Env:   FRAMEWORK_RES   path of framework-res.apk (default /usr/share/android-framework-res/framework-res.apk)
#        AAPT            aapt binary (default: aapt on PATH)
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
repo="$(cd "$here/.." && pwd)"
app="$repo/WelveVo.Droid"
res="$app/Resources"
manifest="$app/Properties/AndroidManifest.xml"
out="$res/Resource.designer.cs"
framework="${FRAMEWORK_RES:-/usr/share/android-framework-res/framework-res.apk}"
aapt="${AAPT:-aapt}"

command -v "$aapt" >/dev/null || { echo "make-resources: '$aapt' not found (apt-get install aapt android-framework-res)" >&2; exit 1; }
[ -f "$framework" ] || { echo "make-resources: $framework not found (apt-get install android-framework-res)" >&2; exit 1; }
[ -f "$manifest" ] || { echo "make-resources: $manifest not found" >&2; exit 1; }
command -v python3 >/dev/null || { echo "make-resources: python3 not found" >&2; exit 1; }

tmp="$(mktemp -d)"
trap 'rm -rf "$tmp"' EXIT

# 1. copy Resources/ to $tmp/res with lower-case file names; remember the original names.
python3 - "$res" "$tmp/res" "$tmp/names.tsv" <<'PY'
import os, re, sys
src, dst, names = sys.argv[1:4]
FILE_TYPES = ('layout', 'menu', 'drawable', 'mipmap', 'anim', 'animator', 'xml', 'raw', 'color', 'font', 'interpolator')
ref = re.compile(r'@(\+?)(layout|menu|drawable|mipmap|anim|animator|xml|raw|font|interpolator)/([A-Za-z0-9_.]+)')
seen = {}
rows = []
for d in sorted(os.listdir(src)):
    sd = os.path.join(src, d)
    if not os.path.isdir(sd):
        continue
    os.makedirs(os.path.join(dst, d))
    base = d.split('-')[0]
    for f in sorted(os.listdir(sd)):
        p = os.path.join(sd, f)
        if not os.path.isfile(p):
            continue
        low = f.lower()
        key = (d, low)
        if key in seen:
            sys.exit(f'make-resources: {d}/{f} and {d}/{seen[key]} differ only by case')
        seen[key] = f
        data = open(p, 'rb').read()
        if f.endswith('.xml'):
            # file-based resources are referenced by their lower-case names inside aapt's copy
            data = ref.sub(lambda m: '@' + m.group(1) + m.group(2) + '/' + m.group(3).lower(), data.decode('utf-8')).encode('utf-8')
        open(os.path.join(dst, d, low), 'wb').write(data)
        if base in FILE_TYPES:
            name = f.split('.')[0]
            rows.append((base, name.lower(), name))
with open(names, 'w') as fh:
    for t, low, orig in sorted(set(rows)):
        fh.write(f'{t}\t{low}\t{orig}\n')
PY

# 2. aapt makes R.java
mkdir -p "$tmp/gen"
"$aapt" package -f -m -J "$tmp/gen" -S "$tmp/res" -M "$manifest" -I "$framework"
rjava="$(find "$tmp/gen" -name R.java -print -quit)"
[ -n "$rjava" ] || { echo "make-resources: aapt made no R.java" >&2; exit 1; }

# 3. R.java -> Resource.designer.cs
python3 - "$rjava" "$tmp/names.tsv" "$tmp/Resource.designer.cs" <<'PY'
import re, sys
rjava, names, out = sys.argv[1:4]
KIND = {'layout': 'Layout', 'id': 'Id', 'string': 'String', 'color': 'Color', 'dimen': 'Dimension',
        'drawable': 'Drawable', 'menu': 'Menu', 'mipmap': 'Mipmap', 'style': 'Style', 'attr': 'Attribute',
        'array': 'Array', 'anim': 'Animation', 'xml': 'Xml', 'animator': 'Animator', 'bool': 'Boolean',
        'integer': 'Integer', 'raw': 'Raw', 'font': 'Font', 'plurals': 'Plurals', 'interpolator': 'Interpolator',
        'fraction': 'Fraction'}
orig = {}
for line in open(names):
    t, low, name = line.rstrip('\n').split('\t')
    orig[(t, low)] = name
text = open(rjava).read()
text = re.sub(r'/\*.*?\*/', '', text, flags=re.S)          # drop javadoc
classes = []
for m in re.finditer(r'public static final class (\w+)\s*\{(.*?)\n    \}', text, re.S):
    jt, body = m.group(1), m.group(2)
    if jt == 'styleable':
        continue
    if jt not in KIND:
        sys.exit(f'make-resources: no C# name for R.{jt}')
    fields = []
    for f in re.finditer(r'public static final int (\w+)\s*=\s*(0x[0-9a-fA-F]+);', body):
        n = orig.get((jt, f.group(1)), f.group(1))
        fields.append((n, f.group(2).lower()))
    classes.append((KIND[jt], sorted(fields, key=lambda x: x[0])))
classes.sort(key=lambda c: c[0])
o = []
o.append('// <auto-generated>')
o.append('// Generated by stubs/make-resources.sh from the R.java that aapt makes of WelveVo.Droid/Resources')
o.append('// and WelveVo.Droid/Properties/AndroidManifest.xml. Do not edit by hand: change the resource')
o.append('// files and rerun stubs/make-resources.sh.')
o.append('// </auto-generated>')
o.append('')
o.append('#pragma warning disable 1591')
o.append('')
o.append('namespace WelveVo.Droid')
o.append('{')
o.append('\t[global::System.CodeDom.Compiler.GeneratedCodeAttribute("stubs/make-resources.sh", "1.0")]')
o.append('\tpublic partial class Resource')
o.append('\t{')
for i, (k, fields) in enumerate(classes):
    if i:
        o.append('')
    o.append(f'\t\tpublic partial class {k}')
    o.append('\t\t{')
    for n, v in fields:
        o.append(f'\t\t\tpublic const int {n} = {v};')
    o.append('\t\t}')
o.append('\t}')
o.append('}')
o.append('')
o.append('#pragma warning restore 1591')
open(out, 'w', newline='\n').write('\n'.join(o) + '\n')
PY
# only touch the file when its content changes
cmp -s "$tmp/Resource.designer.cs" "$out" || cp "$tmp/Resource.designer.cs" "$out"
echo "make-resources: wrote ${out#"$repo"/} ($(grep -c 'public const int' "$out") constants)"
