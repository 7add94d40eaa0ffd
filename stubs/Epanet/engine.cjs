// Driver of the Epanet replacement (stubs/Epanet): runs the EPANET engine of the npm package epanet-js in Node.js
// and answers the toolkit calls that the C# side sends, one a line: the function name and its arguments separated by
// tabs. Each answer is one line: "OK" and the results separated by tabs, or "ERR" with the error code and message.
// The engine works on its own in-memory files; the .inp file is copied in and the report copied out.
const { Project, Workspace } = require("epanet-js");
const fs = require("fs");
const readline = require("readline");

(async () => {
  const ws = new Workspace();
  await ws.loadModule();
  const project = new Project(ws);
  let reportPath = "";

  const copyReport = () => {
    if (reportPath) fs.writeFileSync(reportPath, ws.readFile("net.rpt"));
  };

  const call = (name, a) => {
    const n = (i) => Number(a[i]);
    switch (name) {
      case "ENopen":
        ws.writeFile("net.inp", fs.readFileSync(a[0], "utf8"));
        reportPath = a[1] || "";
        project.open("net.inp", "net.rpt", a[2] ? "net.out" : "");
        return [];
      case "ENopenH": project.openH(); return [];
      case "ENinitH": project.initH(n(0)); return [];
      case "ENrunH": return [project.runH()];
      case "ENnextH": return [project.nextH()];
      case "ENreport": project.report(); copyReport(); return [];
      case "ENcloseH": project.closeH(); return [];
      case "ENclose": project.close(); copyReport(); reportPath = ""; return [];
      case "ENgetcount": return [project.getCount(n(0))];
      case "ENgetlinknodes": { const l = project.getLinkNodes(n(0)); return [l.node1, l.node2]; }
      case "ENgetcoord": { const c = project.getCoordinates(n(0)); return [c.x, c.y]; }
      case "ENgetnodevalue": return [project.getNodeValue(n(0), n(1))];
      case "ENgetlinkvalue": return [project.getLinkValue(n(0), n(1))];
      case "ENgetlinktype": return [project.getLinkType(n(0))];
      case "ENgetnodetype": return [project.getNodeType(n(0))];
      case "ENgetnodeid": return [project.getNodeId(n(0))];
      default: throw new Error("unknown call " + name);
    }
  };

  for await (const line of readline.createInterface({ input: process.stdin })) {
    const parts = line.split("\t");
    let answer;
    try {
      answer = ["OK"].concat(call(parts[0], parts.slice(1)).map(String)).join("\t");
    } catch (e) {
      const message = String((e && e.message) || e).replace(/[\t\r\n]+/g, " ");
      const code = /(\d{3})/.exec(message);
      answer = ["ERR", code ? code[1] : "1", message].join("\t");
    }
    process.stdout.write(answer + "\n");
  }
})();
