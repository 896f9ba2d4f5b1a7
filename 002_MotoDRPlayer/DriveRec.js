// Map page script shared by DriveRec.html (Japanese) and DriveRecEn.html (English).
// The track is a list of lines; toGpsNonPoly starts a new one. The view is scaled to the
// track's bounding box, longitude shrunk by cos(latitude).
var lines = [], marker = null;
var canvas = document.getElementById("map"), ctx = canvas.getContext("2d");

function toGps(lat, lon) {
  if (lines.length == 0) lines.push([]);
  lines[lines.length - 1].push([lat, lon]);
  marker = [lat, lon];
  draw();
}
function toGpsNonPoly(lat, lon) {
  lines.push([[lat, lon]]);
  marker = [lat, lon];
  draw();
}
function clearLine() {
  lines = [];
  marker = null;
  draw();
}

function draw() {
  canvas.width = window.innerWidth;
  canvas.height = window.innerHeight;
  ctx.clearRect(0, 0, canvas.width, canvas.height);
  document.getElementById("msg").style.display = marker ? "none" : "block";
  if (!marker) return;
  var pts = [].concat.apply([marker], lines);
  var minLat = Math.min.apply(null, pts.map(function (p) { return p[0]; }));
  var maxLat = Math.max.apply(null, pts.map(function (p) { return p[0]; }));
  var minLon = Math.min.apply(null, pts.map(function (p) { return p[1]; }));
  var maxLon = Math.max.apply(null, pts.map(function (p) { return p[1]; }));
  var k = Math.cos((minLat + maxLat) / 2 * Math.PI / 180);
  var w = Math.max((maxLon - minLon) * k, 1e-4), h = Math.max(maxLat - minLat, 1e-4);
  var scale = Math.min((canvas.width - 40) / w, (canvas.height - 40) / h);
  function xy(p) {
    return [canvas.width / 2 + ((p[1] - (minLon + maxLon) / 2) * k) * scale,
            canvas.height / 2 - (p[0] - (minLat + maxLat) / 2) * scale];
  }
  ctx.strokeStyle = "#3399ff";
  ctx.lineWidth = 3;
  lines.forEach(function (line) {
    ctx.beginPath();
    line.forEach(function (p, i) { var q = xy(p); if (i == 0) ctx.moveTo(q[0], q[1]); else ctx.lineTo(q[0], q[1]); });
    ctx.stroke();
  });
  var m = xy(marker);
  ctx.fillStyle = "#ff3333";
  ctx.beginPath();
  ctx.arc(m[0], m[1], 6, 0, 2 * Math.PI);
  ctx.fill();
}

window.addEventListener("resize", draw);
document.addEventListener("keydown", function (e) {
  if (window.chrome && chrome.webview) chrome.webview.hostObjects.class.KeyDown(e.keyCode);
});
draw();
