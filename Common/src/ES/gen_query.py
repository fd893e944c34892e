#!/usr/bin/env python3
# Writes Query.Generated.cs: the nested node classes of ES.Query for the query shapes the code uses.
# Run from this folder: python3 gen_query.py
# A shape lists its entities separated by ";". Entity 1 is its component letters; each later
# entity is "m:k letters": joined to entity m by component k of m (or by the same id, k = ID).
# Letters: c plain component, f with a filter Func<C,bool>, t with a time filter Func<C,int,bool>.
SHAPES = """
c | cc | ccc | cccc | ccccc | t | f | tc | ct | fc
c ; 1:1 c | c ; 1:1 cc | c ; 1:1 ccc | c ; 1:ID c | c ; 1:ID cc | c ; 1:ID ccc | c ; 1:ID cccc
c ; 1:ID t | c ; 1:ID fc | cc ; 1:2 c | cc ; 1:2 ccc | cc ; 1:2 ccccc | cc ; 1:2 ccccccc
ccc ; 1:3 c | ccc ; 1:3 f | cccc ; 1:4 c | cccc ; 1:4 cccc | tcc ; 1:3 c | f ; 1:1 c | t ; 1:1 c
fc ; 1:1 ccc | fc ; 1:2 c | tc ; 1:2 cc | c ; 1:1 cc ; 2:2 c ; 1:1 ccc
cc ; 1:2 c ; 1:2 c | cc ; 1:2 cc ; 2:2 c | cc ; 1:2 c ; 2:1 cc | cc ; 1:2 c ; 2:ID c
cc ; 1:2 cc ; 2:2 ccc | cc ; 1:2 c ; 2:ID cc | cc ; 1:ID cc ; 2:2 c
c ; 1:1 c ; 1:1 cf | c ; 1:1 c ; 1:1 c | c ; 1:1 c ; 1:1 cc | c ; 1:1 c ; 2:1 cc | c ; 1:1 c ; 2:ID c
c ; 1:ID c ; 2:1 c | c ; 1:ID ccc ; 2:3 c | c ; 1:ID ccccc ; 2:5 c | c ; 1:ID ccccc ; 2:5 cccc
c ; 1:ID c ; 2:ID c | c ; 1:ID c ; 2:ID cc | c ; 1:ID cccc ; 2:4 c
f ; 1:1 c ; 2:1 c | t ; 1:1 c ; 2:1 c | t ; 1:1 cc ; 2:2 c | fc ; 1:2 c ; 2:1 c
c ; 1:1 c ; 1:1 c ; 1:1 f | t ; 1:1 c ; 2:1 c ; 3:1 c | c ; 1:ID c ; 2:ID cccc ; 3:4 c
c ; 1:ID cc ; 2:ID ccc ; 3:ID c | c ; 1:1 c ; 2:1 cc ; 1:1 c ; 4:1 c | c ; 1:ID ccc ; 2:3 c ; 3:1 c ; 4:1 c
"""
# Shapes Query's own generic Exec forms use (Query.cs).
BASE_CALLBACKS = [(1,), (2,), (2, 1)]

def parse(shape):
    ents = []
    for i, e in enumerate(shape.split(";")):
        w = e.split()
        if i == 0:
            ents.append((0, "0", w[0]))
        else:
            m, k = w[0].split(":")
            ents.append((int(m), k, w[1]))
    return tuple(ents)

shapes = [parse(s) for s in SHAPES.replace("\n", "|").split("|") if s.strip()]

# Trie: a node is one entity of a path; children are the next entities.
tree = {}
for s in shapes:
    node = tree
    for e in s:
        node = node.setdefault(e, {})
    node[None] = True

callbacks = set(BASE_CALLBACKS)
out = []
def w(depth, line):
    out.append("\t" * depth + line if line else "")

def cname(n, j):
    return "C%d%d" % (n, j)

def cparams(path):
    return [cname(n + 1, j + 1) for n, e in enumerate(path) for j in range(len(e[2]))]

def constraints(n, letters):
    return " ".join("where %s : IComponent, new()" % cname(n, j + 1) for j in range(len(letters)))

def comps_class(n, letters):
    return "E%dComponents%d%s" % (n, len(letters), letters)

def ent_class(n, e):
    return "Entity%dJoinTo%dBy%s" % (n, e[0], e[1])

def gen_entity(depth, path, e, children):
    n = len(path) + 1
    name = ent_class(n, e)
    w(depth, "public sealed class %s<T%d>" % (name, n))
    w(depth, "{")
    w(depth + 1, "readonly Plan plan;")
    w(depth + 1, "internal %s(Plan plan) { this.plan = plan; }" % name)
    for letters in sorted(children):
        cs = [cname(n, j + 1) for j in range(len(letters))]
        args, adds = [], []
        for j, l in enumerate(letters):
            args.append("Func<T%d, Table<%s>> s%d" % (n, cs[j], j + 1))
            if l == "f":
                args.append("Func<%s, bool> f%d" % (cs[j], j + 1))
            if l == "t":
                args.append("Func<%s, int, bool> f%d" % (cs[j], j + 1))
            adds.append(".Add(s%d%s)" % (j + 1, "" if l == "c" else ", f%d" % (j + 1)))
        t = "%s<%s>" % (comps_class(n, letters), ", ".join(cs))
        w(depth + 1, "public %s Components<%s>(%s) %s" % (t, ", ".join(cs), ", ".join(args), constraints(n, letters)))
        w(depth + 2, "{ return new %s(plan%s); }" % (t, "".join(adds)))
    for letters in sorted(children):
        gen_comps(depth + 1, path + [(e[0], e[1], letters)], children[letters])
    w(depth, "}")

def gen_comps(depth, path, children):
    n = len(path)
    letters = path[-1][2]
    name = comps_class(n, letters)
    cs = [cname(n, j + 1) for j in range(len(letters))]
    w(depth, "public sealed class %s<%s> %s" % (name, ", ".join(cs), constraints(n, letters)))
    w(depth, "{")
    w(depth + 1, "readonly Plan plan;")
    w(depth + 1, "internal %s(Plan plan) { this.plan = plan; }" % name)
    groups = {}
    for m, k, l in sorted((e for e in children if e is not None), key=lambda e: (e[0], e[1])):
        groups.setdefault((m, k), {})[l] = children[(m, k, l)]
    for e in groups:
        m, k = e
        child = "%s<T%d>" % (ent_class(n + 1, e), n + 1)
        if k == "ID":
            assert m == n, (path, e)
            w(depth + 1, "public %s Join<T%d>() { return new %s(plan.Entity(%d, -1, null)); }" % (child, n + 1, child, m - 1))
            continue
        c = cname(m, int(k))
        part = sum(len(p[2]) for p in path[:m - 1]) + int(k) - 1
        args = "Func<T%d, Table<%s>> sel, Func<%s, ulong> key" % (m, c, c)
        body = "plan.Entity(%d, %d, Plan.Key(key))" % (m - 1, part)
        if m == n:
            w(depth + 1, "public %s Join<T%d>(%s) { return new %s(%s); }" % (child, n + 1, args, child, body))
            same = "%s<T%d>" % (ent_class(n + 1, e), n)
            w(depth + 1, "public %s Join(%s) { return new %s(%s); }" % (same, args, same, body))
        else:
            assert m == 1, (path, e)
            w(depth + 1, "public %s JoinTo1<T%d>(%s) { return new %s(%s); }" % (child, n + 1, args, child, body))
    if None in children:
        w(depth + 1, "public Prepared Prepare(QueryExecutor qe) { return new Prepared(plan); }")
        gen_prepared(depth + 1, path)
    for e, sub in groups.items():
        gen_entity(depth + 1, path, e, sub)
    w(depth, "}")

def gen_prepared(depth, path):
    counts = tuple(len(e[2]) for e in path)
    callbacks.add(counts)
    timed = any("t" in e[2] for e in path)
    cs = cparams(path)
    pat = "_".join(map(str, counts))
    ts = ", ".join("T%d ts%d" % (i + 1, i + 1) for i in range(len(path)))
    tsn = ", ".join("ts%d" % (i + 1) for i in range(len(path)))
    rowargs, p = [], 0
    for n, cnt in enumerate(counts):
        rowargs.append("c.ids[%d]" % n)
        for j in range(cnt):
            rowargs.append("ref t%d.data[c.rows[%d]]" % (p, p))
            p += 1
    tables = " ".join("var t%d = (Table<%s>)c.tables[%d];" % (i, cs[i], i) for i in range(len(cs)))
    w(depth, "public sealed class Prepared : Query")
    w(depth, "{")
    w(depth + 1, "internal Prepared(Plan plan) : base(plan) { }")
    forms = [("", ts + (", int time" if timed else ""), "QueryCallback_%s<%s>" % (pat, ", ".join(cs)), "")]
    if not timed:
        forms.append(("<X>", "X ctx, " + ts, "QueryCallbackX_%s<X, %s>" % (pat, ", ".join(cs)), "ctx, "))
    for gen, params, cb, ctx in forms:
        w(depth + 1, "public void Exec%s(%s, %s f)" % (gen, params, cb))
        w(depth + 1, "{")
        w(depth + 2, "var c = plan.Start(%s, %s);" % ("time" if timed and not gen else "0", tsn))
        w(depth + 2, tables)
        w(depth + 2, "while (c.Next()) f(%s%s);" % (ctx, ", ".join(rowargs)))
        w(depth + 1, "}")
    w(depth, "}")

w(0, "// Generated by gen_query.py from its list of query shapes; edit the list and run it again.")
w(0, "using System;")
w(0, "")
w(0, "namespace ES")
w(0, "{")
w(1, "public partial class Query")
w(1, "{")
w(2, "public Entity1JoinTo0By0<T1> Join<T1>() { return new Entity1JoinTo0By0<T1>(plan.Entity(-1, -1, null)); }")
root = {}
for (m, k, l), sub in tree.items():
    root[l] = sub
gen_entity(2, [], (0, "0"), root)
w(1, "}")
for counts in sorted(callbacks, key=lambda c: (len(c), c)):
    pat = "_".join(map(str, counts))
    tps, args, a = [], [], 0
    for n, cnt in enumerate(counts):
        args.append("ulong id%d" % (n + 1))
        for j in range(cnt):
            a += 1
            tps.append("A%d" % a)
            args.append("ref A%d c%d" % (a, a))
    w(1, "public delegate void QueryCallback_%s<%s>(%s);" % (pat, ", ".join(tps), ", ".join(args)))
    w(1, "public delegate void QueryCallbackX_%s<X, %s>(X ctx, %s);" % (pat, ", ".join(tps), ", ".join(args)))
w(0, "}")
open("Query.Generated.cs", "w").write("\n".join(out) + "\n")
