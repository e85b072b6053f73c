// Uploads every *.zip of this folder to the "maps-v3" container of Azurite's dev account under its
// file name, then prints the settings that point the app at it (a read SAS for that container).
const fs = require("fs");
const { BlobServiceClient, ContainerSASPermissions } = require("@azure/storage-blob");

async function main() {
  const container = BlobServiceClient.fromConnectionString("UseDevelopmentStorage=true").getContainerClient("maps-v3");
  for (let i = 0; ; i++) {
    try { await container.createIfNotExists(); break; }
    catch (e) { if (i == 50) throw e; await new Promise(r => setTimeout(r, 200)); }
  }
  for (const f of fs.readdirSync(__dirname).filter(f => f.endsWith(".zip"))) {
    await container.getBlockBlobClient(f).uploadFile(`${__dirname}/${f}`);
    console.log(`uploaded maps-v3/${f}`);
  }
  const sas = await container.generateSasUrl({ permissions: ContainerSASPermissions.parse("r"), expiresOn: new Date("2099-12-31T00:00:00Z") });
  console.log("NORMETIA_STORAGE_URL=http://127.0.0.1:10000/devstoreaccount1");
  console.log("NORMETIA_STORAGE_SAS=" + sas.split("?")[1]);
}
main().catch(e => { console.error(e.message); process.exit(1); });
